/*
 * Declares OpenProjectCommand, a ProjectCommand subclass that adds no members of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf {
    class OpenProjectCommand : ProjectCommand{}
}
