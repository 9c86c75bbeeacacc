/*
 * Lets the user pick a service for the selected active object's sidebar, popup or picture content
 * from a combo box filled from the current service data. The box starts with a header row that
 * can't be clicked. Then, for each service type (only "picture" types in picture mode), it shows a
 * type row that can't be clicked, an "add service" row and one row per service. Picking a service
 * writes its link into the active object; in picture mode it opens the shared edit form instead.
 * Picking an add row opens the form for that row's type, disables the box and sets isAddService.
 * The after-close event then reselects the result and enables the box again. The list is rebuilt
 * whenever the service data raises its refresh event.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.ComponentModel;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.Resources;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.ViewModel.Service;
using Calmeno.Api;

namespace Calmeno.Editor.Controls.Service
{
    using Service = Calmeno.Editor.ViewModel.Service.Service;

    /// <summary>
    /// Interaction logic for SimpleServiceList.xaml
    /// </summary>
    public partial class SimpleServiceList : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared by every instance and created once in the static constructor.
        /// </summary>
        private static GetEditServiceForm _getEditServiceForm;
        /// <summary>
        /// Set when a selection opens the edit form, either from an add row or a picture service;
        /// the after-close handler only reselects while it is true, then clears it.
        /// </summary>
        private bool isAddService = false;

        static SimpleServiceList()
        {
            _getEditServiceForm = new GetEditServiceForm();
        }
       
      public SimpleServiceList()
      {
         InitializeComponent();

         // In the designer the constructor stops after InitializeComponent, so no service events
         // are subscribed and the box stays empty.
         if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            return;

         ServiceData.CurrentServiceDataChanged += ServiceData_CurrentServiceDataChanged;

         // Until the first refresh event the box shows only this plain-string "no connection"
         // entry, disabled, with the edit button hidden.
         ComboBoxServices.Items.Add(LocalizedStrings.Service_NoConect);
         ComboBoxServices.SelectedIndex = 0;
         ComboBoxServices.IsEnabled = false;
         ButtonEditService.Visibility = Visibility.Hidden;

         RefreshServicesState();
      }

      private ComboBox _selectTypeContent;
      public ComboBox SelectTypeContent
      {
         get => _selectTypeContent;
         set => _selectTypeContent = value;
      }

      private ActiveObjectProxy _activeObjectProxy;
      public ActiveObjectProxy ActiveObjectProxy { get => _activeObjectProxy; set => _activeObjectProxy = value; }
      private ContentControlType _contControlType;
      public ContentControlType ContControlType { get => _contControlType; set => _contControlType = value; }

      void ServiceData_CurrentServiceDataChanged(object sender, EventArgs e)
        {
            RefreshServicesState();
        }

      /// <summary>
      /// Called again on each CurrentServiceDataChanged because the binding source is the instance
      /// current at call time; the edit button follows that instance's IsRequestCompleted.
      /// </summary>
      private void RefreshServicesState()
      {
         ButtonEditService.SetBinding(Button.IsEnabledProperty, new Binding("IsRequestCompleted") { Source = ServiceData.CurrentServiceData });
         ImageEditService.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectProperty/Edit.png", "Calmeno.Editor.Controls"));
         ImageRefreshService.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/AddCycle.png", "Calmeno.Editor.Controls"));
            ServiceData.RefreshServiceChanged += ServiceData_RefreshServiceChanged;
         ServiceData.AfterCloseEditDialogService += ServiceData_AfterCloseEditDialogService;
      }

      void ServiceData_AfterCloseEditDialogService(object sender, EventArgs e)
      {
         // Only selections made through this control set isAddService, so edit-form closings
         // triggered elsewhere skip straight to enabling the box again.
         if (isAddService)
         {
            // A null sender or a Service with an empty ID falls back to RefreshSelectService,
            // which reselects from the active object's stored content.
            if (sender != null && ((Service)sender).ID != "")
            {
               Service service = (Service)sender;
               // FindServiceInData returns 0, the header row, when the new service's link is not
               // in the list.
               ComboBoxServices.SelectedIndex = FindServiceInData(service.LinkService);
               if (ContControlType == ContentControlType.picture)
               {
                  string linkImage = ((Service)sender).LinkImage;
                  // An empty LinkImage reopens the edit form for the same service instead of
                  // setting PictureContent.
                  if (linkImage != "") ActiveObjectProxy.ActiveObject.PictureContent = service.LinkImage;
                  else
                  {
                     _getEditServiceForm.Execute(service);
                  }
               }
            }
            else
               RefreshSelectService();
            isAddService = false;
         }
         // Always runs, undoing the disable done in the selection handler before the form opened.
         ComboBoxServices.IsEnabled = true;
      }

      private void ServiceData_RefreshServiceChanged(object sender, EventArgs e)
        {
            // The layout built here is positional: each add row directly follows its type row. For
            // example, with types A (two services) and B, the rows are 0 header, 1 A, 2 add, 3 and
            // 4 services, 5 B, 6 add. The selection handler relies on this order.
            ComboBoxServices.Items.Clear();
            int countType = ServiceData.CurrentServiceData.ServiceTypes.Count;

            if (countType > 0)
            {
               ComboBoxItem cbi = new ComboBoxItem();
               cbi.Content = LocalizedStrings.Service_SelectService;
               cbi.IsHitTestVisible = false;
               ComboBoxServices.Items.Add(cbi);


               for (int i = 0; i < ServiceData.CurrentServiceData.ServiceTypes.Count; i++)
                {
                  // Outside picture mode every type is listed; in picture mode only types whose
                  // Type is "picture".
                  if (ContControlType != ContentControlType.picture ||
                      (ContControlType == ContentControlType.picture &&
                       ServiceData.CurrentServiceData.ServiceTypes[i].Type == "picture"))
                  {
                     ComboBoxItem serviceTypeComboBoxItem = new ComboBoxItem();
                     serviceTypeComboBoxItem.Background = new SolidColorBrush(Colors.LightGray);
                     serviceTypeComboBoxItem.Foreground = new SolidColorBrush(Colors.Black);
                     serviceTypeComboBoxItem.Margin = new Thickness(2, 5, 2, 2);
                     serviceTypeComboBoxItem.HorizontalContentAlignment = HorizontalAlignment.Center;
                     serviceTypeComboBoxItem.Content = ServiceData.CurrentServiceData.ServiceTypes[i];
                     serviceTypeComboBoxItem.IsHitTestVisible = false;
                     ComboBoxServices.Items.Add(serviceTypeComboBoxItem);

                     ComboBoxItem cbiAdd = new ComboBoxItem();
                     cbiAdd.Foreground = new SolidColorBrush(Colors.Blue);
                     cbiAdd.Content = LocalizedStrings.Service_Button_AddService;
                     ComboBoxServices.Items.Add(cbiAdd);

                     for (int j = 0; j < ServiceData.CurrentServiceData.ServiceTypes[i].Services.Count; j++)
                     {
                        ComboBoxItem serviceComboBoxItem = new ComboBoxItem();
                        serviceComboBoxItem.Foreground = new SolidColorBrush(Colors.Black);
                        serviceComboBoxItem.Content = ServiceData.CurrentServiceData.ServiceTypes[i].Services[j];
                        ComboBoxServices.Items.Add(serviceComboBoxItem);
                     }
                  }
                }
                ComboBoxServices.IsEnabled = true;
                // The edit button is never shown in picture mode, because picking a picture
                // service opens the form directly.
                if (!(ContControlType == ContentControlType.picture))
                {
                    ButtonEditService.Visibility = Visibility.Visible;
                }
                ButtonRefreshService.Visibility = Visibility.Hidden;
            }
            else
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = LocalizedStrings.Service_NoConect;
                ComboBoxServices.Items.Add(comboBoxItem);
                ComboBoxServices.IsEnabled = false;
                ButtonEditService.Visibility = Visibility.Hidden;
                ButtonRefreshService.Visibility = Visibility.Visible;
            }
        }

      /// <summary>
      /// A service row writes its link or opens the form and returns, keeping the edit button
      /// visible. Every other path ends at the last line, which hides the edit button.
      /// </summary>
      private void ComboBoxServices_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         object item = ComboBoxServices.SelectedItem;
         if (item is ComboBoxItem)
         {
            if (((ComboBoxItem)item).Content is Service)
            {
               if (!(ContControlType == ContentControlType.picture))
                  ButtonEditService.Visibility = Visibility.Visible;
               Service service = (Service)((ComboBoxItem)item).Content;
               // A service with an empty ID, or no selected active object, drops to the add-row
               // check; its content is not a string, so it only ends up hiding the edit button.
               if (service.ID != String.Empty && AvsProject.CurrentProject.ActiveObjects.SelectedItem != null)
               {
                  switch (ContControlType)
                  {
                     // The sidebar and popup cases set the Link flag every time, but write the
                     // content only when the link type is Service.
                     case ContentControlType.sidebar:
                        AvsProject.CurrentProject.ActiveObjects.SelectedItem.LinkInSidebar = true;
                        if (AvsProject.CurrentProject.ActiveObjects.SelectedItem.LinkInSidebarType == ContentLinkType.Service)
                           ActiveObjectProxy.ActiveObject.SidebarContent = service.LinkService;
                        break;
                     case ContentControlType.popup:
                        AvsProject.CurrentProject.ActiveObjects.SelectedItem.LinkInPopup = true;
                        if (AvsProject.CurrentProject.ActiveObjects.SelectedItem.LinkInPopupType == ContentLinkType.Service)
                           ActiveObjectProxy.ActiveObject.PopupContent = service.LinkService;
                        break;
                     // Picture mode opens the form with show off and close on; the outcome arrives
                     // through the after-close handler.
                     case ContentControlType.picture:
                        isAddService = true;
                        ComboBoxServices.IsEnabled = false;
                        ServiceData.CurrentServiceData.IsShowFormService = false;
                        ServiceData.CurrentServiceData.IsCloseFormService = true;
                        _getEditServiceForm.Execute(service);
                        break;
                  }
                  return;
               }
            }

            // Index 0 is the header, whose content is also a string, so the check for an index
            // above 0 keeps it from being treated as an add row.
            if (ComboBoxServices.SelectedIndex > 0)
            {
               if (((ComboBoxItem)item).Content is string)
               {
                  if (ComboBoxServices.Items[ComboBoxServices.SelectedIndex - 1] is ComboBoxItem)
                  {
                     // The row above an add row is always its type row, so its content is cast to
                     // ServiceType.
                     ServiceType serviceType = (ServiceType)((ComboBoxItem)ComboBoxServices.Items[ComboBoxServices.SelectedIndex - 1]).Content;
                     if (serviceType != null)
                     {
                        isAddService = true;
                        ComboBoxServices.IsEnabled = false;
                        ServiceData.CurrentServiceData.IsShowFormService = true;
                        _getEditServiceForm.Execute(serviceType.Type);
                     }

                  }
               }
            }
         }
         ButtonEditService.Visibility = Visibility.Hidden;
      }

      /// <summary>
      /// Passes the selected row's content to the form as it is; the form is asked to show itself
      /// when service data exists.
      /// </summary>
      private void ButtonEditService_Click(object sender, RoutedEventArgs e)
        {
         if (!(ComboBoxServices.SelectedItem is ComboBoxItem)) return;
         if (ServiceData.CurrentServiceData != null) ServiceData.CurrentServiceData.IsShowFormService = true;
         _getEditServiceForm.Execute(((ComboBoxItem)ComboBoxServices.SelectedItem).Content);
        }

        /// <summary>
        /// Linear search for the first Service row whose LinkService equals the given link. It
        /// returns 0 for an empty link, for a list of one item or less, or when nothing matches.
        /// The count check also keeps the constructor's lone plain-string entry from being cast.
        /// </summary>
        private int FindServiceInData(string strService)
        {
            if (strService != "") 
            {
                int countServices = ComboBoxServices.Items.Count;
                if (countServices > 1)
                {
                    for (int i = 0; i < countServices; i++)
                    {
                        ComboBoxItem cbi = (ComboBoxItem)ComboBoxServices.Items[i];
                        if (cbi.Content is Service && ((Service)cbi.Content).LinkService == strService)
                        {
                            return i;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes the file name between the last "/" and the last "." ("img/cat.png" gives "cat").
        /// It then returns the first Service row whose LinkService contains that name past position
        /// 0. Both separators must sit past position 0, otherwise it returns 0.
        /// </summary>
        private int FindPictureInData(string strPicture)
        {
            if (!String.IsNullOrEmpty(strPicture))
            {
                int posLast = strPicture.LastIndexOf(".");
                int posStart = strPicture.LastIndexOf("/");
                if (posLast > 0 && posStart>0)
                {
                    string strFind = strPicture.Substring(posStart + 1, posLast - posStart - 1);
                    int countServices = ComboBoxServices.Items.Count;
                    if (countServices > 1)
                    {
                        for (int i = 0; i < countServices; i++)
                        {
                            ComboBoxItem cbi = (ComboBoxItem)ComboBoxServices.Items[i];
                            if (cbi.Content is Service && ((Service)cbi.Content).LinkService.LastIndexOf(strFind)>0)
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses the first non-empty content among sidebar, popup and picture, in that order; with
        /// no selected object or no content it selects the header row.
        /// </summary>
        public void RefreshSelectService()
        {
            string content = String.Empty;
            if (AvsProject.CurrentProject.ActiveObjects.SelectedItem != null)
            {
                content = AvsProject.CurrentProject.ActiveObjects.SelectedItem.SidebarContent;
                if (String.IsNullOrEmpty(content)) content = AvsProject.CurrentProject.ActiveObjects.SelectedItem.PopupContent;
                if (String.IsNullOrEmpty(content)) content = AvsProject.CurrentProject.ActiveObjects.SelectedItem.PictureContent;
            }
            if (String.IsNullOrEmpty(content)) ComboBoxServices.SelectedIndex = 0;
            else
            {
                ComboBoxServices.SelectedIndex = FindServiceInData(content);
            }
        }

        private void ButtonRefreshService_Click(object sender, RoutedEventArgs e)
        {
            // Only asks for a reload; the list itself is rebuilt when RefreshServiceChanged fires.
            ServiceData.CurrentServiceData.RefreshServiceData();
        }
   }
}
