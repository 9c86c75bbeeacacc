/*
 * Concrete active object whose kind is always Single; the id is optional and passed to the base.
 */
using System;

namespace Calmeno.Editor.ViewModel
{
    public class ActiveSingleObject : ActiveObject
    {
        public ActiveSingleObject()
        {

        }
        public ActiveSingleObject(uint id)
            : base(id)
        {
        }

        public override ActiveObjectKind Kind { get { return ActiveObjectKind.Single; } }
    }
}
