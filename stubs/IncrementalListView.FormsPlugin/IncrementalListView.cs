// Stands in for the NuGet package IncrementalListView.FormsPlugin: IncrementalListView, a Xamarin.Forms ListView that
// asks its BindingContext (an ISupportIncrementalLoading) for more items when the list's end comes into view.
// No renderer scrolls here: a row appearing (ListView.ItemAppearing, e.g. raised by SendCellAppearing) or
// NotifyItemAppearing(item) is a row coming into view, and ReachEnd() brings the last row into view.
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace IncrementalListView.FormsPlugin
{
    public interface ISupportIncrementalLoading
    {
        int PageSize { get; set; }
        bool HasMoreItems { get; set; }
        bool IsLoadingIncrementally { get; set; }
        ICommand LoadMoreItemsCommand { get; set; }
    }

    public class IncrementalListView : ListView
    {
        public static readonly BindableProperty PreloadCountProperty =
            BindableProperty.Create(nameof(PreloadCount), typeof(int), typeof(IncrementalListView), 0);

        public IncrementalListView() : this(ListViewCachingStrategy.RetainElement) { }

        public IncrementalListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemAppearing += (s, e) => NotifyItemAppearing(e.Item);
        }

        /// <summary>How many rows before the end the next page is asked for.</summary>
        public int PreloadCount
        {
            get => (int)GetValue(PreloadCountProperty);
            set => SetValue(PreloadCountProperty, value);
        }

        ISupportIncrementalLoading Source => BindingContext as ISupportIncrementalLoading;

        /// <summary>A row shows on screen: when it is within PreloadCount of the end, more items are loaded.</summary>
        public bool NotifyItemAppearing(object item)
        {
            var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList();
            if (items == null || items.Count == 0) return false;
            int index = items.IndexOf(item);
            if (index < 0 || index < items.Count - 1 - PreloadCount) return false;
            return LoadMore();
        }

        /// <summary>Scrolls to the list's end: the last row appears, loading the next page if there is one.</summary>
        public bool ReachEnd()
        {
            var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList();
            if (items == null || items.Count == 0) return LoadMore();
            return NotifyItemAppearing(items[items.Count - 1]);
        }

        bool LoadMore()
        {
            var source = Source;
            if (source == null || source.IsLoadingIncrementally || !source.HasMoreItems) return false;
            var command = source.LoadMoreItemsCommand;
            if (command == null || !command.CanExecute(null)) return false;
            command.Execute(null);
            return true;
        }
    }
}
