// Stand-in for Xamarin.Forms (not served by the package registry): DataTemplate, cells, ListView (realised cells, row taps, pull to refresh), MenuItem/ToolbarItem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> _loadTemplate;

        public DataTemplate() { }
        public DataTemplate(Type type) { Type = type ?? throw new ArgumentNullException(nameof(type)); _loadTemplate = () => Activator.CreateInstance(type); }
        public DataTemplate(Func<object> loadTemplate) { _loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        internal Type Type { get; }
        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        public Func<object> LoadTemplate => _loadTemplate;

        public void SetBinding(BindableProperty property, BindingBase binding) { Values.Remove(property); Bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { Bindings.Remove(property); Values[property] = value; }

        public object CreateContent()
        {
            if (_loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            var content = _loadTemplate();
            if (content is BindableObject bo)
            {
                foreach (var kv in Values) bo.SetValue(kv.Key, kv.Value);
                foreach (var kv in Bindings) bo.SetBinding(kv.Key, kv.Value);
            }
            return content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        /// <summary>
        /// Hands back whatever OnSelectTemplate returns without checking it, whereas Xamarin.Forms
        /// throws when that result is itself a DataTemplateSelector.
        /// </summary>
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public const int DefaultCellHeight = 40;

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        /// <summary>
        /// A plain list in this stub, so added MenuItems get no Parent and no BindingContext from
        /// the cell, whereas Xamarin.Forms parents each context action to its cell.
        /// </summary>
        public IList<MenuItem> ContextActions { get; } = new List<MenuItem>();
        public bool HasContextActions => ContextActions.Count > 0;

        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();
        /// <summary>
        /// Empty in this stub, so no row is re-measured, whereas Xamarin.Forms asks the owning
        /// ListView to re-measure this cell's row.
        /// </summary>
        public void ForceUpdateSize() { }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                OnPropertyChanging();
                RemoveLogicalChild(_view);
                _view = value;
                AddLogicalChild(value);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);
        /// <summary>
        /// No CanExecuteChanged handler is attached here, so IsEnabled does not follow the command,
        /// unlike Xamarin.Forms, which sets IsEnabled from the command's CanExecute.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public override void OnTapped()
        {
            base.OnTapped();
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }
    }

    public class SwitchCell : Cell
    {
        public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SwitchCell)b).OnChanged?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchCell), null);
        public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(SwitchCell), Color.Default);

        public bool On { get => (bool)GetValue(OnProperty); set => SetValue(OnProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }

        public event EventHandler<ToggledEventArgs> OnChanged;
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) : this(selectedItem, -1) { }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) : this(group, item, -1) { }
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public sealed class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).RebuildCells(true));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        /// <summary>
        /// Stored only in this stub: RebuildCells always flattens ItemsSource into one row per
        /// item, and ItemTapped gets a null group, whereas Xamarin.Forms treats each item as a
        /// group of rows when this is true.
        /// </summary>
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild(o as Element); ((Element)b).AddLogicalChild(n as Element); });
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogicalChild(o as Element); ((Element)b).AddLogicalChild(n as Element); });

        readonly object _cellLock = new object();
        List<KeyValuePair<object, Cell>> _cells = new List<KeyValuePair<object, Cell>>();

        public ListView() : this(ListViewCachingStrategy.RetainElement) { }
        public ListView(ListViewCachingStrategy cachingStrategy) { CachingStrategy = cachingStrategy; }

        /// <summary>
        /// Recorded only: RebuildCells keeps one cell per item under every strategy, whereas
        /// Xamarin.Forms with RecycleElement reuses cells by rebinding them to other items.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;

        // The realised cells, one per current item, built from ItemTemplate with BindingContext = item.
        public IReadOnlyList<Cell> TemplatedItems
        {
            get { lock (_cellLock) return _cells.Select(kv => kv.Value).ToList(); }
        }

        /// <summary>
        /// Both overloads are empty here, so nothing scrolls and the renderer gets no request,
        /// unlike Xamarin.Forms.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) { }

        public void BeginRefresh()
        {
            SetValueCore(IsRefreshingProperty, true, SetFlags.KeepBinding);
            Refreshing?.Invoke(this, EventArgs.Empty);
            var cmd = RefreshCommand;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
        }

        public void EndRefresh() => SetValueCore(IsRefreshingProperty, false, SetFlags.KeepBinding);

        // Renderer-side pull gesture.
        public void SendRefreshing() { if (IsPullToRefreshEnabled && IsEnabled) BeginRefresh(); }

        // Renderer-side row tap: selects the item (ItemSelected), taps the cell, raises ItemTapped.
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            object item;
            lock (_cellLock)
            {
                if (index < 0 || index >= _cells.Count) throw new ArgumentOutOfRangeException(nameof(index));
                item = _cells[index].Key;
                if (cell == null) cell = _cells[index].Value;
            }
            if (SelectionMode != ListViewSelectionMode.None)
                SetValueCore(SelectedItemProperty, item, SetFlags.KeepBinding);
            cell?.OnTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        public void SendCellAppearing(Cell cell)
        {
            cell.SendAppearing();
            var idx = IndexOfCell(cell);
            if (idx >= 0) ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext, idx));
        }

        public void SendCellDisappearing(Cell cell)
        {
            cell.SendDisappearing();
            var idx = IndexOfCell(cell);
            if (idx >= 0) ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext, idx));
        }

        int IndexOfCell(Cell cell)
        {
            lock (_cellLock) return _cells.FindIndex(kv => kv.Value == cell);
        }

        void OnSelectedItemChanged(object newValue)
        {
            int idx;
            lock (_cellLock) idx = newValue == null ? -1 : _cells.FindIndex(kv => Equals(kv.Key, newValue));
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(newValue, idx));
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            RebuildCells(false);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RebuildCells(false);

        void RebuildCells(bool templateChanged)
        {
            List<object> items = null;
            var source = ItemsSource;
            for (int attempt = 0; items == null; attempt++)
            {
                try { items = source?.Cast<object>().ToList() ?? new List<object>(); }
                catch (InvalidOperationException) when (attempt < 5) { }
            }
            var removed = new List<Cell>();
            var created = new List<Cell>();
            lock (_cellLock)
            {
                var old = templateChanged ? new List<KeyValuePair<object, Cell>>() : _cells.ToList();
                if (templateChanged) removed.AddRange(_cells.Select(kv => kv.Value));
                var next = new List<KeyValuePair<object, Cell>>(items.Count);
                foreach (var item in items)
                {
                    int i = old.FindIndex(kv => ReferenceEquals(kv.Key, item) || (kv.Key != null && kv.Key.GetType().IsValueType && kv.Key.Equals(item)));
                    if (i >= 0) { next.Add(old[i]); old.RemoveAt(i); continue; }
                    var cell = CreateCell(item);
                    created.Add(cell);
                    next.Add(new KeyValuePair<object, Cell>(item, cell));
                }
                removed.AddRange(old.Select(kv => kv.Value));
                _cells = next;
            }
            foreach (var c in removed) RemoveLogicalChild(c);
            foreach (var c in created) AddLogicalChild(c);
        }

        protected virtual Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        Cell CreateCell(object item)
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
            object content = template?.CreateContent();
            // A View from the template is wrapped in a ViewCell here, whereas Xamarin.Forms casts
            // the template's content to Cell and fails when it is a View.
            var cell = content as Cell ?? (content is View v ? new ViewCell { View = v } : CreateDefault(item));
            cell.BindingContext = item;
            return cell;
        }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public event EventHandler Clicked;

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);

        // Renderer-side: the user picked the item.
        public void Activate()
        {
            if (!IsEnabled) return;
            var cmd = Command;
            if (cmd != null)
            {
                if (!cmd.CanExecute(CommandParameter)) return;
                cmd.Execute(CommandParameter);
            }
            OnClicked();
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }

        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            if (!string.IsNullOrEmpty(icon)) Icon = icon;
            if (activated != null) Clicked += (s, e) => activated();
            Order = order; Priority = priority;
        }

        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
        public string Name { get => Text; set => Text = value; }
    }
}
