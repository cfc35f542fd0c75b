// Stand-in for Xamarin.Forms (not served by the package registry): pages, navigation (NavigationPage stack, modal stack, MasterDetailPage) and alerts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    public interface IPageContainer<out T> where T : Page
    {
        T CurrentPage { get; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page ?? throw new ArgumentNullException(nameof(page)); }
        public Page Page { get; }
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }

    public class ModalPushedEventArgs : ModalEventArgs { public ModalPushedEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }

    // INavigation of an element: stack operations go to the nearest NavigationPage (the element itself or an ancestor), modal ones to the Application.
    internal sealed class ElementNavigation : INavigation
    {
        readonly Element _owner;
        public ElementNavigation(Element owner) { _owner = owner; }

        NavigationPage FindNavigationPage()
        {
            for (var e = _owner; e != null; e = e.Parent)
                if (e is NavigationPage np) return np;
            return null;
        }

        // Rooted in the Application without a NavigationPage: Android throws. Not rooted at all (page not shown yet or removed): nothing happens.
        NavigationPage RequireNavigationPage()
        {
            var np = FindNavigationPage();
            if (np != null) return np;
            Element top = _owner;
            while (top.Parent != null) top = top.Parent;
            if (top is Application) throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            return null;
        }

        static Application App => Application.Current ?? throw new InvalidOperationException("No Application: create the Application before using modal navigation.");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStackSnapshot() ?? new List<Page>();
        public IReadOnlyList<Page> NavigationStack => FindNavigationPage()?.StackSnapshot() ?? (IReadOnlyList<Page>)new List<Page>();
        public void InsertPageBefore(Page page, Page before) => RequireNavigationPage()?.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => RequireNavigationPage()?.PopAsync(animated) ?? Task.FromResult<Page>(null);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => RequireNavigationPage()?.PopToRootAsync(animated) ?? Task.CompletedTask;
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireNavigationPage()?.PushAsync(page, animated) ?? Task.CompletedTask;
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
        public void RemovePage(Page page) => RequireNavigationPage()?.RemovePage(page);
    }

    public class Page : VisualElement
    {
        public const string BusySetSignalName = "Xamarin.BusySet";
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

        internal static readonly object NavLock = new object();

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false,
            propertyChanged: (b, o, n) => { var p = (Page)b; if (p.HasAppeared) MessagingCenter.Send(p, BusySetSignalName, (bool)n); });
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(nameof(BackgroundImage), typeof(FileImageSource), typeof(Page), null);

        readonly ElementCollection<ToolbarItem> _toolbarItems;
        int _appeared;

        public Page() { _toolbarItems = new ElementCollection<ToolbarItem>(this); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public FileImageSource BackgroundImage { get => (FileImageSource)GetValue(BackgroundImageProperty); set => SetValue(BackgroundImageProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        internal bool HasAppeared => System.Threading.Volatile.Read(ref _appeared) == 1;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        protected virtual bool OnBackButtonPressed()
        {
            var app = RealParent as Application;
            if (app == null || this == app.MainPage) return false;
            if (app.ModalStackSnapshot().LastOrDefault() == this) { app.PopModal(); return true; }
            return false;
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // The pages inside this one that are visible while it is (NavigationPage: current page; MasterDetailPage: master and detail).
        internal virtual IEnumerable<Page> VisibleChildren => Enumerable.Empty<Page>();

        public void SendAppearing()
        {
            if (System.Threading.Interlocked.Exchange(ref _appeared, 1) == 1) return;
            if (IsBusy) MessagingCenter.Send(this, BusySetSignalName, true);
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var child in VisibleChildren.ToList()) child?.SendAppearing();
            FindApplication()?.OnPageAppearing(this);
        }

        public void SendDisappearing()
        {
            if (System.Threading.Interlocked.Exchange(ref _appeared, 0) == 0) return;
            if (IsBusy) MessagingCenter.Send(this, BusySetSignalName, false);
            foreach (var child in VisibleChildren.ToList()) child?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            FindApplication()?.OnPageDisappearing(this);
        }

        Application FindApplication()
        {
            for (var e = RealParent; e != null; e = e.RealParent)
                if (e is Application a) return a;
            return Application.Current;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            // With no subscriber the task completes at once with false, whereas in Xamarin.Forms
            // the platform completes it and it stays pending until then.
            if (MessagingCenter.HasSubscribers<Page, AlertArguments>(AlertSignalName)) MessagingCenter.Send<Page, AlertArguments>(this, AlertSignalName, args);
            else args.SetResult(false);
            return args.Result.Task;
        }

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            // As with DisplayAlert, no subscriber gives an immediate null result here instead of a
            // task that the platform completes.
            if (MessagingCenter.HasSubscribers<Page, ActionSheetArguments>(ActionSheetSignalName)) MessagingCenter.Send<Page, ActionSheetArguments>(this, ActionSheetSignalName, args);
            else args.SetResult(null);
            return args.Result.Task;
        }

        /// <summary>
        /// Empty in this stub, so no child is measured or placed, unlike Xamarin.Forms, which lays
        /// each child out in the given area.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected void OnChildMeasureInvalidated() => LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild(o as Element); ((Element)b).AddLogicalChild(n as Element); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(MasterDetailPage), true);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        Page _master, _detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }
        public virtual bool ShouldShowToolbarButton() => true;

        public event EventHandler IsPresentedChanged;

        public Page Master
        {
            get => _master;
            // Any non-null page is accepted here, whereas Xamarin.Forms also throws when the page
            // set as Master has no Title.
            set => Swap(ref _master, value);
        }

        public Page Detail
        {
            get => _detail;
            set => Swap(ref _detail, value);
        }

        void Swap(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (value == null) throw new ArgumentNullException(name);
            Page old;
            lock (NavLock)
            {
                old = field;
                if (old == value) return;
                field = value;
            }
            OnPropertyChanging(name);
            AddLogicalChild(value);
            if (HasAppeared) { old?.SendDisappearing(); value.SendAppearing(); }
            if (old != null && old != _master && old != _detail) RemoveLogicalChild(old);
            OnPropertyChanged(name);
        }

        internal override IEnumerable<Page> VisibleChildren => new[] { _master, _detail }.Where(p => p != null);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                if (_master?.SendBackButtonPressed() == true) return true;
                IsPresented = false;
                return true;
            }
            if (_detail?.SendBackButtonPressed() == true) return true;
            return base.OnBackButtonPressed();
        }
    }

    public class NavigationPage : Page, IPageContainer<Page>
    {
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleIconProperty = BindableProperty.CreateAttached("TitleIcon", typeof(FileImageSource), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }

        public NavigationPage(Page root)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            _stack.Add(root);
            AddLogicalChild(root);
        }

        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static FileImageSource GetTitleIcon(BindableObject bindable) => (FileImageSource)bindable.GetValue(TitleIconProperty);
        public static void SetTitleIcon(BindableObject bindable, FileImageSource value) => bindable.SetValue(TitleIconProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public Page CurrentPage { get { lock (NavLock) return _stack.LastOrDefault(); } }
        public Page RootPage { get { lock (NavLock) return _stack.FirstOrDefault(); } }
        public int StackDepth { get { lock (NavLock) return _stack.Count; } }
        internal IReadOnlyList<Page> StackSnapshot() { lock (NavLock) return _stack.ToList(); }

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        internal override IEnumerable<Page> VisibleChildren { get { var c = CurrentPage; return c == null ? Enumerable.Empty<Page>() : new[] { c }; } }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            Page previous;
            lock (NavLock)
            {
                if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
                previous = _stack.LastOrDefault();
                _stack.Add(page);
            }
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) { previous?.SendDisappearing(); page.SendAppearing(); }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            // This task is already complete and animated is ignored, as in the other stack methods
            // here, whereas in Xamarin.Forms the task finishes only after the platform renderer
            // has carried out the push.
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            Page popped, current;
            lock (NavLock)
            {
                if (_stack.Count <= 1) return Task.FromResult<Page>(null);
                popped = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
                current = _stack[_stack.Count - 1];
            }
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) { popped.SendDisappearing(); current.SendAppearing(); }
            RemoveLogicalChild(popped);
            Popped?.Invoke(this, new NavigationEventArgs(popped));
            return Task.FromResult(popped);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            List<Page> removed;
            Page root;
            lock (NavLock)
            {
                if (_stack.Count <= 1) return Task.CompletedTask;
                root = _stack[0];
                removed = _stack.Skip(1).ToList();
                _stack.RemoveRange(1, _stack.Count - 1);
            }
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) { removed.Last().SendDisappearing(); root.SendAppearing(); }
            foreach (var p in removed) RemoveLogicalChild(p);
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(root));
            return Task.CompletedTask;
        }

        public void InsertPageBefore(Page page, Page before)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (before == null) throw new ArgumentNullException(nameof(before));
            lock (NavLock)
            {
                var i = _stack.IndexOf(before);
                if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
                if (_stack.Contains(page)) throw new ArgumentException("Cannot insert page which is already in the navigation stack");
                _stack.Insert(i, page);
            }
            AddLogicalChild(page);
        }

        public void RemovePage(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            bool isCurrent;
            lock (NavLock)
            {
                isCurrent = page == _stack.LastOrDefault();
                if (isCurrent && _stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
                if (!isCurrent && !_stack.Remove(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            }
            if (isCurrent) { PopAsync(); return; }
            RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            var current = CurrentPage;
            if (current?.SendBackButtonPressed() == true) return true;
            if (StackDepth > 1) { PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title; Message = message; Accept = accept; Cancel = cancel;
            Result = new TaskCompletionSource<bool>();
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; }
        public void SetResult(bool result) => Result.TrySetResult(result);
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Title = title; Cancel = cancel; Destruction = destruction;
            Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
            Result = new TaskCompletionSource<string>();
        }

        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; }
        public void SetResult(string result) => Result.TrySetResult(result);
    }
}
