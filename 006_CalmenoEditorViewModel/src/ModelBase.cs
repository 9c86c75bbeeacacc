using System;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Базовый класс поведения моделей которые уведомляют об изменении свойств
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Событие об изменении свойства элемента управления
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Уведомляет подписанные элементы управления об изменении свойств
        /// </summary>
        /// <param name="propertyNames">Массив имен изменяемых свойств</param>
        protected void OnPropertyChanged(params string[] propertyNames)
        {
            // Raises one PropertyChanged per name, in the order given; an empty array raises
            // nothing.
            foreach (string propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Уведомляет подписанные элементы управления об изменении свойства
        /// </summary>
        /// <param name="propertyName">Имя изменяемого свойства</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler unsubscribing on another
            // thread between the null check and the call cannot cause a null reference.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
                temp(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Проверка корректности имени параметра
        /// </summary>
        /// <param name="propertyName">Имя проверяемого параметра</param>
        [Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            // проверка имени в текущем классе
            
            PropertyInfo[] properties = this.GetType().GetProperties();

            // Only public properties of the runtime type are searched, so a name valid in a
            // derived class passes here. The call is compiled away outside DEBUG builds.
            if (!properties.Any(p => p.Name == propertyName))
                throw new ArgumentException("Wrong property name.", "propertyName");
        }

        #endregion
    }

    public abstract class LocalizationResourceBase<T> : ModelBase
    {
        #region Properties

      

        private T _resource;

        /// <summary>
        /// Ресурс языка
        /// </summary>
        public T Resource
        {
            get
            {
                return _resource;
            }

            set
            {
                _resource = value;
                OnPropertyChanged("Resource");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Метод инициализации ресурса
        /// </summary>
        public abstract void InitializeResource();

        #endregion

        #region Ctor

        private readonly EventHandler _cultureChangedHandler;

        protected LocalizationResourceBase()
        {
            // The static event holds only a weak reference to this instance, so the instance can be
            // collected and the finalizer below removes the subscription.
            WeakReference weakThis = new WeakReference(this);
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                LocalizationResourceBase<T> target = weakThis.Target as LocalizationResourceBase<T>;
                if (target != null)
                    target.LocalizationResourceBase_CurrentCultureChanged(sender, e);
                else
                    CultureChanger.CurrentCultureChanged -= handler;
            };
            _cultureChangedHandler = handler;
            CultureChanger.CurrentCultureChanged += handler;
            // Calls the abstract method from the base constructor, before the derived constructor
            // body runs; an override must not depend on fields that the derived constructor sets.
            InitializeResource();
        }

        ~LocalizationResourceBase()
        {
            CultureChanger.CurrentCultureChanged -= _cultureChangedHandler;
        }

        private void LocalizationResourceBase_CurrentCultureChanged(object sender, EventArgs e)
        {
            InitializeResource();
        }

        #endregion
    }
}
