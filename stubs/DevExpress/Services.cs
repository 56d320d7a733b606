// Stand-in for DevExpress WPF behaviors and services (not served by any registry): Interaction.Behaviors,
// EventToCommand, and the services a view declares for its view model (DXMessageBoxService, WinUIMessageBoxService,
// DispatcherService, SaveFileDialogService, OpenFileDialogService), each registered in the service container of
// the DataContext of the element it is attached to, under its x:Name.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Mvvm.UI.Interactivity;
using Microsoft.Win32;

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>Something attached to an element. A Freezable, so that its bindings see the element's DataContext and names.</summary>
    public abstract class Behavior : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
            OnAttached();
        }

        protected virtual void OnAttached() { }
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>Attaches the behaviors added to it to its element.</summary>
    public class BehaviorCollection : FreezableCollection<Behavior>
    {
        internal DependencyObject Owner;

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                // Only behaviors added after Owner is set get attached, and removing one does not
                // detach it in this stub. DevExpress's Interaction detaches behaviors that are
                // removed.
                if (Owner != null && e.NewItems != null)
                    foreach (Behavior b in e.NewItems) b.Attach(Owner);
            };
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public static class Interaction
    {
        static readonly DependencyProperty behaviors = DependencyProperty.RegisterAttached("BehaviorCollection", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var c = (BehaviorCollection)obj.GetValue(behaviors);
            if (c == null)
            {
                c = new BehaviorCollection { Owner = obj };
                obj.SetValue(behaviors, c);
            }
            return c;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    /// <summary>A service: registers itself, under its Name, in the service container of its element's DataContext.
    /// A view shown for several view models in turn (a tab's content) stays registered in each of them.</summary>
    [RuntimeNameProperty("Name")]
    public abstract class ServiceBase : Behavior
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(ServiceBase),
            new PropertyMetadata(null, (d, e) => ((ServiceBase)d).Register()));

        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }

        protected override void OnAttached()
        {
            if (AssociatedObject is FrameworkElement fe) fe.DataContextChanged += (s, e) => Register();
            Register();
        }

        void Register()
        {
            ((AssociatedObject as FrameworkElement)?.DataContext as ISupportServices)?.ServiceContainer.RegisterService(Name, this);
        }

        protected Window OwnerWindow => AssociatedObject == null ? null : Window.GetWindow(AssociatedObject);
    }

    /// <summary>Executes Command with CommandParameter when its element raises the event EventName.</summary>
    public class EventToCommand : Behavior
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register("EventName", typeof(string), typeof(EventToCommand),
            new PropertyMetadata("Loaded", (d, e) => ((EventToCommand)d).Subscribe()));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommand));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommand));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        /// <summary>The element whose event it is.</summary>
        public object Source => AssociatedObject;

        EventInfo subscribedEvent;
        Delegate handler;

        protected override void OnAttached() => Subscribe();

        void Subscribe()
        {
            subscribedEvent?.RemoveEventHandler(AssociatedObject, handler);
            subscribedEvent = null;
            if (AssociatedObject == null || string.IsNullOrEmpty(EventName)) return;
            EventInfo ev = AssociatedObject.GetType().GetEvent(EventName) ?? throw new ArgumentException("No event " + EventName);
            MethodInfo m = typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            handler = Delegate.CreateDelegate(ev.EventHandlerType, this, m);
            ev.AddEventHandler(AssociatedObject, handler);
            subscribedEvent = ev;
        }

        void OnEvent(object sender, EventArgs e)
        {
            ICommand command = Command;
            object parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }

    public class DispatcherService : ServiceBase, IDispatcherService
    {
        public void BeginInvoke(Action action) { Dispatcher.BeginInvoke(action); }
    }

    /// <summary>IMessageBoxService on WPF's MessageBox, owned by the element's window.</summary>
    public abstract class MessageBoxServiceBase : ServiceBase, IMessageBoxService
    {
        public MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon = MessageIcon.None)
        {
            Window owner = OwnerWindow;
            var b = (MessageBoxButton)button;
            var i = (MessageBoxImage)icon;
            return (MessageResult)(owner != null ? MessageBox.Show(owner, messageBoxText, caption, b, i) : MessageBox.Show(messageBoxText, caption, b, i));
        }
    }

    public abstract class FileDialogServiceBase : ServiceBase
    {
        public string Filter { get; set; }
        public IFileInfo File { get; private set; }

        protected bool Show(FileDialog dialog, string directoryName, Action<CancelEventArgs> fileOK)
        {
            dialog.Filter = Filter ?? "";
            dialog.InitialDirectory = directoryName ?? "";
            if (fileOK != null) dialog.FileOk += (s, e) => fileOK(e);
            Window owner = OwnerWindow;
            bool ok = (owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true;
            File = ok ? new FileInfoWrapper(dialog.FileName) : null;
            return ok;
        }
    }

    public class SaveFileDialogService : FileDialogServiceBase, ISaveFileDialogService
    {
        public string DefaultFileName { get; set; }
        public string DefaultExt { get; set; }

        public bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName, string fileName)
        {
            var dialog = new SaveFileDialog { DefaultExt = DefaultExt ?? "", FileName = fileName ?? DefaultFileName ?? "" };
            return Show(dialog, directoryName, fileOK);
        }
    }

    public class OpenFileDialogService : FileDialogServiceBase, IOpenFileDialogService
    {
        public bool ShowDialog(string directoryName) => Show(new OpenFileDialog(), directoryName, null);
    }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// This stub shows WPF's plain MessageBox, unlike DevExpress, whose DXMessageBoxService shows
    /// its own themed DXMessageBox.
    /// </summary>
    public class DXMessageBoxService : DevExpress.Mvvm.UI.MessageBoxServiceBase
    {
    }
}

namespace DevExpress.Xpf.WindowsUI
{
    /// <summary>
    /// This stub shows WPF's plain MessageBox, unlike DevExpress, whose WinUIMessageBoxService
    /// shows a message box in its own WindowsUI style.
    /// </summary>
    public class WinUIMessageBoxService : DevExpress.Mvvm.UI.MessageBoxServiceBase
    {
    }
}
