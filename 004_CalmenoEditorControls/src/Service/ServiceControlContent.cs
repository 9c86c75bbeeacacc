/*
 * A WPF content control that keeps the service lists in step with the selected active object and
 * drives the service editor dialog from shared service data. The commands for service types,
 * services and directories are static, so they are created once for the type. Each instance
 * reselects the linked service whenever the current project changes or the service data is
 * refreshed. On load it subscribes to property changes of the current shared ServiceData and moves
 * that subscription if the instance has changed. When a request completes, the editor is opened if
 * a show was pending, then closed with a close event or left open with an error message.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calmeno.Api;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.Service;

namespace Calmeno.Editor.Controls.Service
{
	/// <summary>
	/// Класс описывающий основную контрольку для Services и Link (отображение свойств, отредактированоого объекта)
	/// </summary>
      public class ServiceControlContent : ContentControl
	{
		private ServiceData _currentServiceData;
		private TypeExecuteCommand _typeExecuteCommand;
		public static GetServiceTypes _getServiceTypes;
		public static GetServices _getServices;
		private static GetDirectories _getDirectories;

		static ServiceControlContent()
		{
			_getServiceTypes = new GetServiceTypes();
			_getServices = new GetServices();
			_getDirectories = new GetDirectories();
		}

		private bool _isOpenCompleted = false;

		public ServiceControlContent()
		{
			Loaded += ServiceControlContent_Loaded;
			AvsProject.CurrentProjectChanged += AvsProject_CurrentProjectChanged;
               ServiceData.RefreshServiceChanged+=ServiceData_RefreshServiceChanged;
			_typeExecuteCommand = TypeExecuteCommand.None;
		}

		private void ServiceData_RefreshServiceChanged(object sender, EventArgs e)
		{
			SelectLinkOrService();
		}

		private void AvsProject_CurrentProjectChanged(object sender, EventArgs e)
		{
			SelectLinkOrService();
		}

		/// <summary>
		/// Marks in each service type's list the service that the selected object's sidebar or
		/// popup shows (its content type is Service); with a plain link or content none is marked.
		/// </summary>
		private void SelectLinkOrService()
		{
			if (ServiceData.CurrentServiceData == null || AvsProject.CurrentProject == null)
				return;

			ActiveObject activeObject = AvsProject.CurrentProject.ActiveObjects.SelectedItem;
			// An empty link makes the predicate false for every service, so each list's selection
			// becomes null.
			string link = string.Empty;
			// The sidebar link wins over the popup link when both are of type Service.
			if (activeObject != null && activeObject.LinkInSidebarType == ContentLinkType.Service)
				link = activeObject.SidebarContent;
			else if (activeObject != null && activeObject.LinkInPopupType == ContentLinkType.Service)
				link = activeObject.PopupContent;

			foreach (ServiceType serviceType in ServiceData.CurrentServiceData.ServiceTypes)
				serviceType.Services.SelectedItem = serviceType.Services.FirstOrDefault(service => !string.IsNullOrEmpty(link) && service.LinkService == link);
		}

		private void ServiceControlContent_Loaded(object sender, RoutedEventArgs e)
		{
			if (ServiceData.CurrentServiceData != null)
			{
				// Detaching from the earlier instance stops events from stale service data once
				// Loaded fires again with new data.
				if (_currentServiceData != null)
					_currentServiceData.PropertyChanged -= CurrentServiceData_PropertyChanged;
				ServiceData.CurrentServiceData.PropertyChanged += CurrentServiceData_PropertyChanged;
				_currentServiceData = ServiceData.CurrentServiceData;
			}
		}

		private void CurrentServiceData_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName== "IsOpenService")
			{
				// This blocks the handling thread for 50 ms before the flag is read.
				System.Threading.Thread.Sleep(50);
				_isOpenCompleted = ServiceData.CurrentServiceData.IsOpenService;

			}

			if (e.PropertyName == "IsRequestCompleted")
			{
				if (ServiceData.CurrentServiceData.IsRequestCompleted
					&& ServiceData.CurrentServiceData.IsShowFormService)
				{
					// The pending action is switched from show to close before the editor opens.
					ServiceData.CurrentServiceData.IsShowFormService = false;
					ServiceData.CurrentServiceData.IsCloseFormService = true;

					ApiHelper.ServiceEditor.ShowServiceEditor((object)ServiceData.CurrentServiceData.CurrentService);
				}
				if (ServiceData.CurrentServiceData.IsRequestCompleted
					&& ServiceData.CurrentServiceData.IsCloseFormService)
				{
					// An empty ErrorString means success: the close event is raised with the
					// current service, then the editor is closed. Otherwise the error is shown in
					// the editor.
					if (string.IsNullOrEmpty(ServiceData.CurrentServiceData.ErrorString))
					{
						ServiceData.CurrentServiceData.SetEventCloseEditDialogService(
							ServiceData.CurrentServiceData.CurrentService);
						ApiHelper.ServiceEditor.Close();
					}
					else
					{
						ApiHelper.ServiceEditor.ShowErrorMessage(ServiceData.CurrentServiceData.ErrorString);
					}
				}
			}
		}
	}
}
