/*
 * Loads one employee's absence requests from a REST service one page at a time and exposes them as
 * a bindable list for an incremental list view. LoadMoreItems fetches the page at Counter, appends
 * it to lstTemp and republishes that collection as LstAssenze. RefreshListCommand resets Counter
 * and lstTemp and reloads page zero, while RefreshCommand reloads page zero into a new collection
 * without touching Counter or lstTemp. Counter, lstTemp, Total and HasMoreItems are shared by all
 * three paths, and each request sends IdDipendente as it stands when the command runs.
 */
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.ComponentModel;
using IncrementalListView.FormsPlugin;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipendenteAppCross.DipendenteApp.ViewModels
{
    public class WrapperRichiestaAssenzaViewModel : INotifyPropertyChanged, ISupportIncrementalLoading
    {
        #region PROPERTIES

        /// <summary>
        /// Zero-based page index sent to the service; it is incremented after each successful
        /// fetch, so the next call asks for the following page.
        /// </summary>
        public int Counter = 0;
        public int PageSize { get; set; } = 10;
        /// <summary>
        /// Item count reported by the service, compared with the loaded count to decide
        /// HasMoreItems.
        /// </summary>
        public int Total;
        /// <summary>
        /// Accumulates every page fetched since the last reset; LstAssenze is pointed at this same
        /// instance after each page.
        /// </summary>
        public ObservableCollection<WrapperRichiestaAssenza> lstTemp = null;

        #endregion

        #region PROPERTIES CONTROL

        private bool _isLoading;
        private bool _isRefreshing = false;
        private bool _isEmpty;
        private bool _isLoadingIncrementally;
        private bool _hasMoreItems;

        private ObservableCollection<WrapperRichiestaAssenza> _lstAssenze;

        #endregion

        #region INTERFACE

        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand LoadMoreItemsCommand { get; set; }
        public ICommand RefreshCommand { get; protected set; }
        public ICommand RefreshListCommand { get; protected set; }

        #endregion

        #region GETTERS AND SETTERS
        public string IdDipendente { get; set; }
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                // IsLoading and IsEmpty raise PropertyChanged only when the value really changes,
                // while the other setters raise it on every assignment.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsLoading"));
                }
            }
        }
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                _isRefreshing = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsRefreshing"));
            }
        }
        public bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
            set
            {
                if (_isEmpty != value)
                {
                    _isEmpty = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsEmpty"));
                }
            }
        }

        public bool IsLoadingIncrementally
        {
            get
            {
                return _isLoadingIncrementally;
            }
            set
            {
                _isLoadingIncrementally = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsLoadingIncrementally"));
            }
        }
        public bool HasMoreItems
        {
            get
            {
                return _hasMoreItems;
            }
            set
            {
                _hasMoreItems = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("HasMoreItems"));
            }
        }

        public ObservableCollection<WrapperRichiestaAssenza> LstAssenze
        {
            get
            {
                return _lstAssenze;
            }
            set
            {
                _lstAssenze = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LstAssenze"));
            }
        }

        #endregion

        #region METHODS

        private async Task LoadMoreItems()
        {
            // The flag is set again in finally, because an exception skips the reset at the end of
            // the try block.
            IsLoadingIncrementally = true;
            try
            {
                var end = 0;
                // Requests page Counter with PageSize items; with PageSize 10 and Counter 2 this
                // asks for items 20 to 29.
                var ret = await new RestService(false).FindRiepilogoAssenze(IdDipendente, Counter, PageSize);
                // IsEmpty starts as true and becomes false only when a response arrives with a
                // positive Total, so a null response leaves the list marked empty.
                IsEmpty = true;
                if (ret != null)
                {
                    Counter++;
                    Total = ret.Total;
                    if (Total > 0)
                    {
                        IsEmpty = false;
                    }
                    if (LstAssenze == null)
                    {
                        LstAssenze = new ObservableCollection<WrapperRichiestaAssenza>();
                    }
                    if (lstTemp == null)
                    {
                        lstTemp = new ObservableCollection<WrapperRichiestaAssenza>();
                    }
                    lstTemp.AddRange(ret.Content);
                    // The same lstTemp instance is republished, passing through null first, so
                    // bindings get two notifications and see the value change before it comes
                    // back.
                    LstAssenze = null;
                    LstAssenze = lstTemp;
                    end = LstAssenze.Count();
                }
                // With Total 23 and PageSize 10, the counts after each page are 10, 20 and 23, so
                // HasMoreItems stays true until the third page. If ret is null, end stays 0 and
                // Total keeps its previous value, so HasMoreItems is false only when that Total is
                // 0.
                if (end == Total)
                {
                    HasMoreItems = false;
                }
                else
                {
                    HasMoreItems = true;
                }
                IsLoadingIncrementally = false;
            }
            catch (Exception exe)
            {
                ErrorHelper.ManageError(exe);

                // Builds a log entry from the selected user and the full exception text and stores
                // it through DbHelper.
                LogExeptionApp leApp = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), exe.ToString());
                DbHelper.InsertLogExeption(leApp);
            }
            finally
            {
                IsLoading = false;
                IsLoadingIncrementally = false;
            }
        }

        #endregion

        public WrapperRichiestaAssenzaViewModel()
        {
            // Wraps the async loader so the list view can invoke it as an ICommand.
            LoadMoreItemsCommand = new Command(async () => await LoadMoreItems());

            // Starts as true so the incremental list view asks for the first page.
            HasMoreItems = true;

            RefreshCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;
                    // Always fetches page 0 into a fresh collection; Counter and lstTemp are not
                    // reset, so a later LoadMoreItems appends to the old lstTemp and replaces this
                    // list with it.
                    var ret = await new RestService(false).FindRiepilogoAssenze(IdDipendente, 0, PageSize);
                    if (ret != null)
                    {
                        LstAssenze = new ObservableCollection<WrapperRichiestaAssenza>(ret.Content);
                        Total = ret.Total;
                    }
                }
                catch (Exception exe)
                {
                    ErrorHelper.ManageError(exe);

                    LogExeptionApp leApp = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), exe.ToString());
                    DbHelper.InsertLogExeption(leApp);
                }
                finally
                {
                    IsLoading = false;
                }
            });

            RefreshListCommand = new Command(async () =>
            {
                try
                {
                    IsRefreshing = true;
                    // Resetting the page index and the accumulator makes this command rebuild the
                    // list from page 0.
                    Counter = 0;
                    lstTemp = null;
                    var ret = await new RestService(false).FindRiepilogoAssenze(IdDipendente, Counter, PageSize);
                    IsEmpty = true;
                    if (ret != null)
                    {
                        // Counter becomes 1, so the next LoadMoreItems call asks for the second
                        // page.
                        Counter++;
                        if (lstTemp == null)
                        {
                            lstTemp = new ObservableCollection<WrapperRichiestaAssenza>();
                        }
                        lstTemp.AddRange(ret.Content);
                        LstAssenze = null;
                        LstAssenze = lstTemp;
                        Total = ret.Total;
                        // With Total 5 and PageSize 10, the first page holds all 5 items, so
                        // HasMoreItems becomes false.
                        HasMoreItems = !(LstAssenze.Count() == Total);
                        if (Total > 0)
                        {
                            IsEmpty = false;
                        }
                    }
                }
                catch (Exception exe)
                {
                    ErrorHelper.ManageError(exe);

                    LogExeptionApp leApp = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), exe.ToString());
                    DbHelper.InsertLogExeption(leApp);
                }
                finally
                {
                    // Only IsRefreshing is cleared here; IsLoading and IsLoadingIncrementally are
                    // left as they were.
                    IsRefreshing = false;
                }

            });
        }
    }
}
