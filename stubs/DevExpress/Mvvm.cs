// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm, not served by any registry): ViewModelBase with its
// property bag, its service container and an XxxCommand for each [Command] method; DelegateCommand, Messenger,
// the service interfaces and GetRequiredService. No WPF type in this file: view models are made in tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm
{
    public interface IServiceContainer
    {
        void RegisterService(string key, object service);
        T GetService<T>(string key = null) where T : class;
    }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    /// <summary>Services by key; without a key, the last registered service of the type (unnamed ones first).</summary>
    public class ServiceContainer : IServiceContainer
    {
        readonly List<KeyValuePair<string, object>> services = new List<KeyValuePair<string, object>>();

        public void RegisterService(string key, object service)
        {
            lock (services)
            {
                services.RemoveAll(p => ReferenceEquals(p.Value, service) || (key != null && p.Key == key));
                services.Add(new KeyValuePair<string, object>(key, service));
            }
        }

        public T GetService<T>(string key = null) where T : class
        {
            lock (services)
            {
                T any = null;
                for (int i = services.Count - 1; i >= 0; i--)
                {
                    if (!(services[i].Value is T s)) continue;
                    if (services[i].Key == key) return s;
                    if (key == null && any == null) any = s;
                }
                return any;
            }
        }
    }

    public class ViewModelBase : INotifyPropertyChanged, ISupportServices, ICustomTypeDescriptor
    {
        static readonly ConcurrentDictionary<Type, PropertyDescriptorCollection> properties = new ConcurrentDictionary<Type, PropertyDescriptorCollection>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<MethodInfo, ICommand> commands = new Dictionary<MethodInfo, ICommand>();
        readonly ServiceContainer serviceContainer = new ServiceContainer();

        public event PropertyChangedEventHandler PropertyChanged;

        IServiceContainer ISupportServices.ServiceContainer => serviceContainer;

        protected T GetService<T>() where T : class { return serviceContainer.GetService<T>(); }

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            lock (values) return values.TryGetValue(propertyName, out object v) ? (T)v : default(T);
        }

        protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = null) => SetValue(value, null, propertyName);

        protected bool SetValue<T>(T value, Action changedCallback, [CallerMemberName] string propertyName = null)
        {
            lock (values)
            {
                if (EqualityComparer<T>.Default.Equals(values.TryGetValue(propertyName, out object old) ? (T)old : default(T), value)) return false;
                values[propertyName] = value;
            }
            RaisePropertyChanged(propertyName);
            changedCallback?.Invoke();
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal ICommand GetCommand(MethodInfo method)
        {
            lock (commands)
            {
                if (!commands.TryGetValue(method, out ICommand command))
                    commands[method] = command = new DelegateCommand<object>(p => Invoke(method, p));
                return command;
            }
        }

        void Invoke(MethodInfo method, object parameter)
        {
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                args[i] = ParameterConverter.Convert(i == 0 ? parameter : null, ps[i].ParameterType);
            try { method.Invoke(this, args); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // The real properties, then XxxCommand for each public [Command] method Xxx that no real property already names.
        PropertyDescriptorCollection Properties()
        {
            return properties.GetOrAdd(GetType(), t =>
            {
                var list = new List<PropertyDescriptor>();
                foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(t)) list.Add(p);
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    if (m.IsDefined(typeof(CommandAttribute), true) && !list.Exists(p => p.Name == m.Name + "Command"))
                        list.Add(new CommandPropertyDescriptor(t, m));
                return new PropertyDescriptorCollection(list.ToArray(), true);
            });
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);
        string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);
        string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);
        TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => Properties();
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) => Properties();
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;

        sealed class CommandPropertyDescriptor : PropertyDescriptor
        {
            readonly Type owner;
            readonly MethodInfo method;

            public CommandPropertyDescriptor(Type owner, MethodInfo method) : base(method.Name + "Command", null)
            {
                this.owner = owner;
                this.method = method;
            }

            public override Type ComponentType => owner;
            public override bool IsReadOnly => true;
            public override Type PropertyType => typeof(ICommand);
            public override object GetValue(object component) => ((ViewModelBase)component).GetCommand(method);
            public override void SetValue(object component, object value) { throw new NotSupportedException(); }
            public override bool CanResetValue(object component) => false;
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) => false;
        }
    }

    /// <summary>A command parameter as the type the method takes (e.g. a double or decimal to int, "True" to bool, a name to an enum).</summary>
    static class ParameterConverter
    {
        public static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class DelegateCommand : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers added to CanExecuteChanged are dropped in this stub, so the event is never
        /// raised and a bound control never re-queries CanExecute. The DevExpress DelegateCommand
        /// does raise CanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => canExecute == null || canExecute();
        public void Execute(object parameter) { if (CanExecute(parameter)) execute(); }
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// As in the non-generic stub above, CanExecuteChanged subscriptions are dropped here, and
        /// CanExecute always returns true.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) { execute((T)ParameterConverter.Convert(parameter, typeof(T))); }
    }

    /// <summary>Keeps the actions registered for a message type (held for the life of the program); nothing in the project sends one.</summary>
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        readonly List<Delegate> actions = new List<Delegate>();

        public void Register<T>(object recipient, Action<T> action)
        {
            // The recipient is ignored in this stub, and there is no way to unregister or send.
            // The DevExpress Messenger keeps each action with its recipient.
            lock (actions) actions.Add(action);
        }
    }

    public enum MessageButton { OK = 0, OKCancel = 1 }
    public enum MessageIcon { None = 0, Error = 16, Information = 64 }
    public enum MessageResult { OK = 1, Cancel = 2 }

    public interface IMessageBoxService
    {
        MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon = MessageIcon.None);
    }

    public interface IDispatcherService
    {
        void BeginInvoke(Action action);
    }

    public interface IFileInfo
    {
        string GetFullName();
    }

    public class FileInfoWrapper : IFileInfo
    {
        readonly string fullName;
        public FileInfoWrapper(string fileName) { fullName = Path.GetFullPath(fileName); }
        public string GetFullName() => fullName;
    }

    public interface ISaveFileDialogService
    {
        string Filter { get; set; }
        string DefaultFileName { get; set; }
        string DefaultExt { get; set; }
        IFileInfo File { get; }
        bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName, string fileName);
    }

    public interface IOpenFileDialogService
    {
        string Filter { get; set; }
        IFileInfo File { get; }
        bool ShowDialog(string directoryName);
    }
}

namespace DevExpress.Mvvm.DataAnnotations
{
    /// <summary>Marks a public method Xxx of a ViewModelBase that XAML binds as XxxCommand.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }
}

namespace DevExpress.Mvvm.POCO
{
    public static class POCOViewModelExtensions
    {
        public static T GetRequiredService<T>(this object viewModel) where T : class
        {
            return GetRequiredService<T>(viewModel, null);
        }

        public static T GetRequiredService<T>(this object viewModel, string key) where T : class
        {
            T service = (viewModel as ISupportServices)?.ServiceContainer.GetService<T>(key);
            if (service == null)
                throw new InvalidOperationException(string.Format("Service {0}{1} not found.", typeof(T).Name, key == null ? "" : " \"" + key + "\""));
            return service;
        }
    }
}
