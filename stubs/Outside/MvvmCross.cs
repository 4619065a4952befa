// Stand-in for MvvmCross (core, IoC, view models, commands, navigation, messenger, file store,
// converters): the members the app calls, doing their real work on plain .NET.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider { get; set; } = new MvxIoCProvider();

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool CanResolve<T>() where T : class;
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    /// <summary>Container with constructor injection, singletons, lazy singletons and types built on each resolve.</summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        readonly ConcurrentDictionary<Type, Func<object>> factories = new ConcurrentDictionary<Type, Func<object>>();

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (factories.TryGetValue(type, out var factory)) return factory();
            throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");
        }

        public bool CanResolve<T>() where T : class => factories.ContainsKey(typeof(T));

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => factories[typeof(TInterface)] = () => instance;

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => RegisterLazy(typeof(TInterface), () => constructor());

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterLazy(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => factories[typeof(TFrom)] = () => IoCConstruct(typeof(TTo));

        public void RegisterLazy(Type type, Func<object> constructor)
        {
            var lazy = new Lazy<object>(constructor);
            factories[type] = () => lazy.Value;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string ending) => types.Where(t => t.Name.EndsWith(ending));

        public static IEnumerable<(Type Type, Type[] Interfaces)> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => (t, t.GetInterfaces()));

        public static void RegisterAsLazySingleton(this IEnumerable<(Type Type, Type[] Interfaces)> registrations)
        {
            var provider = (MvxIoCProvider)Mvx.IoCProvider;
            foreach (var (type, interfaces) in registrations)
            {
                // One instance serves all the interfaces of a type.
                var lazy = new Lazy<object>(() => provider.IoCConstruct(type));
                foreach (var contract in interfaces)
                {
                    provider.RegisterLazy(contract, () => lazy.Value);
                }
            }
        }
    }
}

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty)));
            return Task.CompletedTask;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(this.GetPropertyNameFromExpression(property));

        public Task RaiseAllPropertiesChanged() => RaisePropertyChanged(string.Empty);

        protected void InvokeOnMainThread(Action action) => StandIn.Phone.MainThread(action);
    }

    public static class MvxPropertyNameExtensionMethods
    {
        public static string GetPropertyNameFromExpression<T>(this object target, Expression<Func<T>> expression) => ((MemberExpression)expression.Body).Member.Name;
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResultSource
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel, IMvxViewModelResultSource { }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult> { }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
    }

    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection() { }

        public MvxObservableCollection(IEnumerable<T> items) : base(items) { }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList()) Add(item);
        }

        public void ReplaceWith(IEnumerable<T> items)
        {
            var list = items.ToList();
            Clear();
            AddRange(list);
        }

        public void RemoveItems(IEnumerable<T> items)
        {
            foreach (var item in items.ToList()) Remove(item);
        }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null) => Data = data ?? new Dictionary<string, string>();

        public IDictionary<string, string> Data { get; }
    }

    /// <summary>What the navigation hands to the presenter: the view model to show and how.</summary>
    public class MvxViewModelRequest
    {
        public Type ViewModelType { get; set; }
        public IMvxViewModel ViewModelInstance { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
    }

    public interface IMvxAppStart
    {
        Task StartAsync();
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : class, IMvxViewModel
    {
        public Task StartAsync() => Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel>();
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize() { }

        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetConstructors().Any());

        protected void RegisterAppStart<TViewModel>() where TViewModel : class, IMvxViewModel
            => Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
    }

    /// <summary>Calls a handler when one named property of an object changes.</summary>
    public class MvxPropertyChangedListener : IDisposable
    {
        readonly INotifyPropertyChanged source;
        readonly Dictionary<string, List<Action>> handlers = new Dictionary<string, List<Action>>();

        public MvxPropertyChangedListener(INotifyPropertyChanged source)
        {
            this.source = source;
            source.PropertyChanged += OnPropertyChanged;
        }

        public MvxPropertyChangedListener Listen<T>(Expression<Func<T>> property, Action handler)
        {
            var name = source.GetPropertyNameFromExpression(property);
            if (!handlers.TryGetValue(name, out var list)) handlers[name] = list = new List<Action>();
            list.Add(handler);
            return this;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var pair in handlers.Where(h => string.IsNullOrEmpty(e.PropertyName) || h.Key == e.PropertyName).ToList())
            {
                pair.Value.ForEach(handler => handler());
            }
        }

        public void Dispose() => source.PropertyChanged -= OnPropertyChanged;
    }
}

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();
        bool CanExecute();
        void RaiseCanExecuteChanged();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxAsyncCommand, IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => StandIn.Phone.MainThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));

        /// <summary>A fault in a command that nobody awaits is written to the log, as the app would report it.</summary>
        protected static async void Run(Func<Task> work)
        {
            try
            {
                await work();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Unhandled in command: {e}");
            }
        }

        protected static T Cast<T>(object parameter) => parameter == null ? default : (T)parameter;
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute() => canExecute?.Invoke() ?? true;
        public bool CanExecute(object parameter) => CanExecute();
        public void Execute() { if (CanExecute()) execute(); }
        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        readonly Action<T> execute;
        readonly Func<T, bool> canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => canExecute?.Invoke(parameter) ?? true;
        public bool CanExecute() => CanExecute(default(T));
        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));
        public void Execute(T parameter) { if (CanExecute(parameter)) execute(parameter); }
        public void Execute() => Execute(default(T));
        public void Execute(object parameter) => Execute(Cast<T>(parameter));
    }

    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        readonly Func<Task> execute;
        readonly Func<bool> canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute() => canExecute?.Invoke() ?? true;
        public bool CanExecute(object parameter) => CanExecute();
        public Task ExecuteAsync(object parameter = null) => CanExecute() ? execute() : Task.CompletedTask;
        public void Execute() => Run(() => ExecuteAsync());
        public void Execute(object parameter) => Execute();
    }

    public class MvxAsyncCommand<T> : MvxCommandBase, IMvxAsyncCommand<T>
    {
        readonly Func<T, Task> execute;
        readonly Func<T, bool> canExecute;

        public MvxAsyncCommand(Func<T, CancellationToken, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this(parameter => execute(parameter, CancellationToken.None), canExecute, allowConcurrentExecutions) { }

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => canExecute?.Invoke(parameter) ?? true;
        public bool CanExecute() => CanExecute(default(T));
        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));
        public Task ExecuteAsync(T parameter) => CanExecute(parameter) ? execute(parameter) : Task.CompletedTask;
        public Task ExecuteAsync(object parameter = null) => ExecuteAsync(Cast<T>(parameter));
        public void Execute(T parameter) => Run(() => ExecuteAsync(parameter));
        public void Execute() => Execute(default(T));
        public void Execute(object parameter) => Execute(Cast<T>(parameter));
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>Shows and closes the view of a view model; the phone's presenter implements it.</summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModelResult<TResult>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>;
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
    }

    /// <summary>
    /// Creates the view model through the container, calls Prepare and starts Initialize, then hands
    /// it to the presenter; a view model with a result is awaited until it sets its result.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModel
            => Show(Load<TViewModel>(vm => vm.Prepare()), presentationBundle);

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModel<TParameter>
            => Show(Load<TViewModel>(vm => vm.Prepare(param)), presentationBundle);

        public Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModelResult<TResult>
            => ShowForResult<TResult>(Load<TViewModel>(vm => vm.Prepare()), presentationBundle);

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : class, IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
            => ShowForResult<TResult>(Load<TViewModel>(vm => vm.Prepare(param)), presentationBundle);

        public Task<bool> Close(IMvxViewModel viewModel) => Presenter?.Close(viewModel) ?? Task.FromResult(true);

        public Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            viewModel.CloseCompletionSource?.TrySetResult(result);
            return Close(viewModel);
        }

        static Presenters.IMvxViewPresenter Presenter
            => Mvx.IoCProvider.CanResolve<Presenters.IMvxViewPresenter>() ? Mvx.IoCProvider.Resolve<Presenters.IMvxViewPresenter>() : null;

        static TViewModel Load<TViewModel>(Action<TViewModel> prepare) where TViewModel : class, IMvxViewModel
        {
            var viewModel = Mvx.IoCProvider.IoCConstruct<TViewModel>();
            prepare(viewModel);
            Initialize(viewModel);
            return viewModel;
        }

        static async void Initialize(IMvxViewModel viewModel)
        {
            try
            {
                await viewModel.Initialize();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Initialize of {viewModel.GetType().Name} failed: {e}");
            }
        }

        static Task<bool> Show(IMvxViewModel viewModel, IMvxBundle presentationBundle)
        {
            var request = new MvxViewModelRequest
            {
                ViewModelType = viewModel.GetType(),
                ViewModelInstance = viewModel,
                PresentationValues = presentationBundle?.Data ?? new Dictionary<string, string>(),
            };
            return Presenter?.Show(request) ?? Task.FromResult(true);
        }

        static async Task<TResult> ShowForResult<TResult>(IMvxViewModelResult<TResult> viewModel, IMvxBundle presentationBundle)
        {
            var closed = new TaskCompletionSource<object>();
            viewModel.CloseCompletionSource = closed;
            await Show(viewModel, presentationBundle);
            try
            {
                return (TResult)await closed.Task;
            }
            catch (TaskCanceledException)
            {
                return default;
            }
        }
    }
}

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender) => Sender = sender;

        public object Sender { get; }
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        readonly Action dispose;

        public MvxSubscriptionToken(Action dispose) => this.dispose = dispose;

        public void Dispose() => dispose();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Delivers each published message to the subscribers of its type.</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        readonly List<(MvxSubscriptionToken Token, Type Type, Action<object> Deliver)> subscriptions = new List<(MvxSubscriptionToken, Type, Action<object>)>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add(typeof(TMessage), message => deliveryAction((TMessage)message));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
            => Add(typeof(TMessage), message => StandIn.Phone.MainThread(() => deliveryAction((TMessage)message)));

        MvxSubscriptionToken Add(Type type, Action<object> deliver)
        {
            MvxSubscriptionToken token = null;
            token = new MvxSubscriptionToken(() => Remove(token));
            lock (subscriptions) subscriptions.Add((token, type, deliver));
            return token;
        }

        void Remove(MvxSubscriptionToken token)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.Token == token);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage => Remove(token);

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<object>> receivers;
            lock (subscriptions) receivers = subscriptions.Where(s => s.Type.IsInstanceOfType(message)).Select(s => s.Deliver).ToList();
            receivers.ForEach(deliver => deliver(message));
        }
    }
}

namespace MvvmCross.Plugin.File
{
    public interface IMvxFileStore
    {
        bool DeleteFile(string path);
    }

    public class MvxFileStore : IMvxFileStore
    {
        public bool DeleteFile(string path)
        {
            if (!System.IO.File.Exists(path)) return false;
            System.IO.File.Delete(path);
            return true;
        }
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Convert((TFrom)value, targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => ConvertBack((TTo)value, targetType, parameter, culture);
    }
}
