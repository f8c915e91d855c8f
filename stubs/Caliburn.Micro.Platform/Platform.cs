// Stand-in for the WPF platform part of Caliburn.Micro (not served by any registry), with only
// what this product uses: the bootstrapper, the window manager, view location by naming convention
// (ViewModels.XViewModel -> Views.XView, or Views.X.<context>), binding by convention (an element
// named like a property binds that property, one named like a method calls it, guarded by
// Can<Method>), View.Model for composing child views, and the platform provider that closes a
// screen's window. Screens, conductors, the event aggregator and the container come from the
// served Caliburn.Micro.Core.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context).Show();
        }

        /// <summary>
        /// The model's view in a window that activates the model, asks it before closing and
        /// deactivates it after.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            var window = EnsureWindow(rootModel, view, isDialog);
            ViewModelBinder.Bind(rootModel, window, context);
            if (rootModel is IHaveDisplayName && BindingOperations.GetBinding(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.OneWay });

            (rootModel as IActivate)?.ActivateAsync(CancellationToken.None);
            window.Closing += (sender, e) =>
            {
                // The screens here answer at once; one that has not answered yet may close.
                var canClose = (rootModel as IGuardClose)?.CanCloseAsync(CancellationToken.None);
                e.Cancel = canClose != null && canClose.IsCompleted && !canClose.Result;
            };
            window.Closed += (sender, e) => (rootModel as IDeactivate)?.DeactivateAsync(true, CancellationToken.None);
            return window;
        }

        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            if (view is Window window)
                return window;
            window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            if (isDialog && Application.Current?.MainWindow != null && Application.Current.MainWindow != window)
                window.Owner = Application.Current.MainWindow;
            return window;
        }
    }

    public static class ViewLocator
    {
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            if (model is IViewAware aware && context == null && aware.GetView(null) is UIElement existing && !(existing is Window))
                return existing;

            var modelType = model.GetType();
            var viewName = modelType.FullName.Replace(".ViewModels.", ".Views.");
            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            if (context != null)
                viewName = viewName.Substring(0, viewName.Length - "View".Length) + "." + context;
            var viewType = modelType.Assembly.GetType(viewName);
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + modelType.FullName };
            return (UIElement)Activator.CreateInstance(viewType);
        }
    }

    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) { return d.GetValue(ModelProperty); }

        public static void SetModel(DependencyObject d, object value) { d.SetValue(ModelProperty, value); }

        /// <summary>
        /// Shows the model's view, bound to the model, as the content of the element.
        /// </summary>
        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl host))
                return;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }
            var view = ViewLocator.LocateForModel(e.NewValue, host, null);
            ViewModelBinder.Bind(e.NewValue, view, null);
            host.Content = view;
        }
    }

    public static class ViewModelBinder
    {
        private static DataTemplate itemTemplate;

        /// <summary>
        /// Items shown through their own views.
        /// </summary>
        private static DataTemplate ItemTemplate
        {
            get
            {
                return itemTemplate ?? (itemTemplate = (DataTemplate)XamlReader.Parse(
                    "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:cal='clr-namespace:Caliburn.Micro;assembly=Caliburn.Micro.Platform'>" +
                    "<ContentControl cal:View.Model='{Binding}' IsTabStop='False' /></DataTemplate>"));
            }
        }

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
                element.DataContext = viewModel;
            (viewModel as IViewAware)?.AttachView(view, context);
            foreach (var named in NamedElements(view))
                BindByConvention(viewModel, named);
        }

        private static IEnumerable<FrameworkElement> NamedElements(DependencyObject root)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                if (child is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                    yield return element;
                // A composed child view is bound to its own model.
                if (View.GetModel(child) != null)
                    continue;
                foreach (var nested in NamedElements(child))
                    yield return nested;
            }
        }

        private static void BindByConvention(object viewModel, FrameworkElement element)
        {
            var type = viewModel.GetType();
            var method = type.GetMethod(element.Name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method != null && element is ButtonBase button)
            {
                button.Click += (sender, e) => method.Invoke(viewModel, null);
                if (type.GetProperty("Can" + element.Name) != null)
                    button.SetBinding(UIElement.IsEnabledProperty, new Binding("Can" + element.Name) { Mode = BindingMode.OneWay });
                return;
            }

            var property = type.GetProperty(element.Name);
            if (property == null)
                return;
            var twoWay = property.CanWrite && property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay;
            switch (element)
            {
                case TextBox textBox:
                    textBox.SetBinding(TextBox.TextProperty, new Binding(element.Name) { Mode = twoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    break;
                case TextBlock textBlock:
                    textBlock.SetBinding(TextBlock.TextProperty, new Binding(element.Name) { Mode = BindingMode.OneWay });
                    break;
                case ToggleButton toggle:
                    toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(element.Name) { Mode = twoWay });
                    break;
                case Selector selector:
                    selector.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(element.Name) { Mode = BindingMode.OneWay });
                    var selected = type.GetProperty("Selected" + Singular(element.Name));
                    if (selected != null)
                        selector.SetBinding(Selector.SelectedItemProperty, new Binding(selected.Name) { Mode = BindingMode.TwoWay });
                    UseItemViews(selector);
                    break;
                case ItemsControl items:
                    items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(element.Name) { Mode = BindingMode.OneWay });
                    UseItemViews(items);
                    break;
                case RangeBase range:
                    range.SetBinding(RangeBase.ValueProperty, new Binding(element.Name) { Mode = BindingMode.OneWay });
                    break;
                case Image image:
                    image.SetBinding(Image.SourceProperty, new Binding(element.Name) { Mode = BindingMode.OneWay });
                    break;
                case ContentControl content:
                    content.SetBinding(View.ModelProperty, new Binding(element.Name) { Mode = BindingMode.OneWay });
                    break;
            }
        }

        private static void UseItemViews(ItemsControl items)
        {
            if (items.ItemTemplate == null && string.IsNullOrEmpty(items.DisplayMemberPath))
                items.ItemTemplate = ItemTemplate;
        }

        private static string Singular(string name)
        {
            return name.EndsWith("ies") ? name.Substring(0, name.Length - 3) + "y" : name.EndsWith("s") ? name.Substring(0, name.Length - 1) : name;
        }
    }

    /// <summary>
    /// Runs work on the WPF dispatcher and closes a screen's window with its dialog result.
    /// </summary>
    public class XamlPlatformProvider : IPlatformProvider
    {
        private static System.Windows.Threading.Dispatcher Dispatcher { get { return Application.Current.Dispatcher; } }

        public bool InDesignMode { get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); } }

        public bool PropertyChangeNotificationsOnUIThread { get { return true; } }

        public void BeginOnUIThread(Action action) { Dispatcher.BeginInvoke(action); }

        public Task OnUIThreadAsync(Func<Task> action) { return Dispatcher.InvokeAsync(action).Task.Unwrap(); }

        public void OnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.Invoke(action);
        }

        public object GetFirstNonGeneratedView(object view) { return view; }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is FrameworkElement element && !element.IsLoaded)
                element.Loaded += (sender, e) => handler(view);
            else
                handler(view);
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            handler(view);
        }

        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return cancellationToken =>
            {
                foreach (var view in views.OfType<DependencyObject>())
                {
                    var window = view as Window ?? Window.GetWindow(view);
                    if (window == null)
                        continue;
                    try
                    {
                        // Closes a dialog with its result; a window shown without ShowDialog refuses it.
                        window.DialogResult = dialogResult;
                    }
                    catch (InvalidOperationException)
                    {
                        window.Close();
                    }
                    break;
                }
                return Task.CompletedTask;
            };
        }
    }

    public abstract class BootstrapperBase
    {
        public void Initialize()
        {
            PlatformProvider.Current = new XamlPlatformProvider();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Configure();
            Application.Current.Startup += OnStartup;
        }

        protected virtual void Configure() { }

        protected virtual object GetInstance(Type service, string key) { return Activator.CreateInstance(service); }

        protected virtual IEnumerable<object> GetAllInstances(Type service) { return new[] { Activator.CreateInstance(service) }; }

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected void DisplayRootViewFor<TViewModel>()
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.Get<TViewModel>());
        }
    }
}
