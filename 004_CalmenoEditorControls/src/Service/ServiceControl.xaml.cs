/*
 * Code-behind for a WPF control whose DataContext is a ServiceType, with buttons to add, edit and
 * delete its services. The add and edit buttons get their IsEnabled bound to IsRequestCompleted on
 * the shared ServiceData.CurrentServiceData. The add and edit handlers set IsShowFormService to
 * true before running the edit-form command. The edit and delete handlers first select the clicked
 * service in the Services list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.ViewModel.Service;

namespace Calmeno.Editor.Controls.Service
{
    /// <summary>
    /// Interaction logic for ServiceControl.xaml
    /// </summary>
    public partial class ServiceControl : UserControl
    {
        /// <summary>
        /// Both commands are static, so every ServiceControl instance shares these same two
        /// objects.
        /// </summary>
        private static readonly GetEditServiceForm _editService = new GetEditServiceForm();
        private static readonly DeleteService _delService = new DeleteService();

        public ServiceControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ButtonAddService.SetBinding(IsEnabledProperty, new Binding("IsRequestCompleted") { Source = ServiceData.CurrentServiceData });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ServiceData.CurrentServiceData.IsShowFormService = true;

            // DataContext must be a ServiceType, or this cast throws InvalidCastException.
            var value = (ServiceType)DataContext;

            // Add passes the ServiceType's Type value, whereas the edit handler passes a Service
            // object.
            _editService.Execute(value.Type);
        }

        private void ButtonEditService_Loaded(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;

            button.SetBinding(IsEnabledProperty, new Binding("IsRequestCompleted") { Source = ServiceData.CurrentServiceData });

            var img = new Image();

            // The icon URI is built by ApiHelper.ResourceUri.GetUri from a relative asset path and
            // the assembly name.
            img.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectProperty/editserv.png", "Calmeno.Editor.Controls"));

            button.Content = img;
        }

        private void ButtonEditService_Click(object sender, RoutedEventArgs e)
        {
            var value = (ServiceType)DataContext;
            // The button's DataContext is the clicked Service, while the control's DataContext is
            // its ServiceType.
            var service = (Calmeno.Editor.ViewModel.Service.Service)((Button)sender).DataContext;

            value.Services.SelectedItem = service;
            ServiceData.CurrentServiceData.IsShowFormService = true;

            _editService.Execute(service);
        }

        private void ButtonDelService_Click(object sender, RoutedEventArgs e)
        {
            var value = (ServiceType)DataContext;
            var service = (Calmeno.Editor.ViewModel.Service.Service)((Button)sender).DataContext;

            value.Services.SelectedItem = service;

            // Unlike edit, delete leaves IsShowFormService unchanged.
            _delService.Execute(service);
        }

        private void ListBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
