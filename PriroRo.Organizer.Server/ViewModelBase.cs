using System.ComponentModel;
using System.Diagnostics;
using GalaSoft.MvvmLight.Command;
using System;
using PriroRo.Organizer.Server.Code;
using PriroRo.Organizer.Server.Commands;
using System.Windows;
using PriroRo.Pdf.Converter.Registration;
using System.ServiceModel;
namespace PriroRo.Organizer.Server
{
    /// <summary>
    /// Base class for all ViewModel classes in the application. 
    /// It provides support for property change notifications and commands 
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {

        #region Constructor

        
        protected ViewModelBase()
        {          
        }

        #endregion // Constructor

        #region Public Members

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns whether an exception is thrown, or if a Debug.Fail() is used
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // This is reached only when the runtime type, subclass members included, has no
                // public property of that name. Calls vanish from builds without DEBUG defined.
                string msg = "Invalid property name: " + propertyName;

                // Without an override this stays false, because the private setter is never used
                // here. A bad name then hits Debug.Fail instead of throwing.
                if (this.ThrowOnInvalidPropertyName)
                    throw new ArgumentException(msg);
                else
                    Debug.Fail(msg);
            }
        }

        #endregion // INotifyPropertyChanged Members

        #endregion //Public Members

        #region Protected Helpers
        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }            
        }

        #endregion // Protected Helpers
    }
}
