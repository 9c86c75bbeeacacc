/*
 * Holds copied editor data in process memory instead of the system clipboard. Clipboard keeps one
 * object that each SetData replaces. ClipboardExt keeps a list that PushData appends to and
 * GetData reads from its end.
 */
using System.Windows;
using System.Collections;

namespace Calmeno.Editor.Commands {
    public static class Clipboard {
        private static object _data;

        public static void SetData<T>(T data) where T : class {
            _data = data;
        }
        public static T GetData<T>() where T : class {
            try {
                // A stored object of another type makes the cast throw, and the catch returns
                // null.
                return (T)_data;
            }
            catch {
                return default(T);
            }
        }
    }

    public static class ClipboardExt {
        private static IList _list = new ArrayList();

        public static void Clear() {
                _list.Clear();
        }

        public static void PushData<T>(T data) where T : class {
                _list.Add(data);
        }

        public static T GetData<T>() where T : class {
            // On an empty list the index is -1, so the indexer throws and null comes back.
            return GetDataByIndex<T>(_list.Count - 1);
        }

        public static T GetDataByIndex<T>(int index) where T : class {
            try {
                return (T)_list[index];
            }
            catch {
                return default(T);
            }
        }
    }
}
