/*
 * Creates media player elements by MediaElementType and caches at most one per type, binding each
 * element's properties to the video data once, at creation. CreateMediaElement also records the
 * requested type as current, and Current looks up the cached element for that type through
 * GetMediaElement. New elements start with a null DataContext, so their bindings have no source
 * until a caller assigns the video data.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Calmeno.Log;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Generic;

namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
    public class MediaElementFactory
    {
        /// <summary>
        /// Stays None until CreateMediaElement is first called; None is never cached, so Current
        /// returns null until then.
        /// </summary>
        private MediaElementType _mediaElementType = MediaElementType.None;

        /// <summary>
        /// Caching means each element is built and bound only once and is then reused on every
        /// later request for its type.
        /// </summary>
        private Dictionary<MediaElementType, MediaElementAbstract> _elements = new Dictionary<MediaElementType, MediaElementAbstract>();

        /// <summary>
        /// Follows the last type passed to CreateMediaElement, even when that call failed: an
        /// unsupported type becomes current and returns null, so Current then returns null as well.
        /// </summary>
        public MediaElementAbstract Current
        {
            get
            {
                return GetMediaElement(MediaElementType);
            }
        }

        public MediaElementType MediaElementType
        {
            get
            {
                return _mediaElementType;
            }
        }

        public MediaElementAbstract CreateMediaElement(MediaElementType type)
        {
            // Recorded before the cache check, so a cached type, a new type and an unsupported
            // type all become the current type.
            _mediaElementType = type;
            if (!_elements.ContainsKey(type))
            {
                MediaElementAbstract element;
                switch (type)
                {
                    case MediaElementType.Emgu:
                        element = new MediaElementEmguWrapper();
                        // Paths are relative to the element's DataContext. The TwoWay bindings let
                        // the player write duration, frame size, frame rate, frame and state back
                        // into the video's data, while SelectedRange and Uri use each property's default
                        // binding mode.
                        element.SetBinding(MediaElementEmguWrapper.DurationProperty, new System.Windows.Data.Binding("Duration") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementEmguWrapper.VideoWidthProperty, new System.Windows.Data.Binding("VideoWidth") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementEmguWrapper.VideoHeightProperty, new System.Windows.Data.Binding("VideoHeight") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementEmguWrapper.CurrentFrameProperty, new System.Windows.Data.Binding("CurrentVideoFrame") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementEmguWrapper.FrameRateProperty, new System.Windows.Data.Binding("FrameRate") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementEmguWrapper.CurrentStateProperty, new System.Windows.Data.Binding("CurrentState") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementEmguWrapper.SelectedRangeProperty, new System.Windows.Data.Binding("SelectedRange"));
                        element.SetBinding(MediaElementEmguWrapper.SourceProperty, new System.Windows.Data.Binding("Uri"));
                        break;

                    case MediaElementType.MediaElement:
                        element = new MediaElementWrapper();
                        // Same bindings as the Emgu wrapper, except that no FrameRate binding is
                        // set for this wrapper.
                        element.SetBinding(MediaElementWrapper.DurationProperty, new System.Windows.Data.Binding("Duration") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementWrapper.VideoWidthProperty, new System.Windows.Data.Binding("VideoWidth") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementWrapper.VideoHeightProperty, new System.Windows.Data.Binding("VideoHeight") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementWrapper.CurrentFrameProperty, new System.Windows.Data.Binding("CurrentVideoFrame") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementWrapper.CurrentStateProperty, new System.Windows.Data.Binding("CurrentState") { Mode = System.Windows.Data.BindingMode.TwoWay });
                        element.SetBinding(MediaElementWrapper.SelectedRangeProperty, new System.Windows.Data.Binding("SelectedRange"));
                        element.SetBinding(MediaElementWrapper.SourceProperty, new System.Windows.Data.Binding("Uri"));
                        break;

                    // Unknown types, None included, are not cached, and each request for one
                    // returns null.
                    default:
                        return null;
                }
                // A local null also stops the element inheriting a DataContext from any parent it
                // is placed in, so the bindings stay unresolved until the video data is assigned
                // explicitly.
                element.DataContext = null;
                element.HorizontalAlignment = HorizontalAlignment.Center;
                element.VerticalAlignment = VerticalAlignment.Center;
                _elements.Add(type, element);
                return element;
            }
            else
            {
                // The cached element is returned as is, with its current DataContext and bindings
                // unchanged.
                return _elements[type];
            }
        }

        public MediaElementAbstract GetMediaElement(MediaElementType type)
        {
            try
            {
                // Dictionary keys are unique, so at most one entry matches. When none matches, the
                // default KeyValuePair has a null Value, so an uncached type yields null. Any
                // exception is logged, and null is returned.
                return _elements.Where(elem => elem.Key == type).SingleOrDefault().Value;
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
            }
            return null;
        }
    }
}
