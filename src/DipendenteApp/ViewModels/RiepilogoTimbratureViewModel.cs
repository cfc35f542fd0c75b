/*
 * View model that loads the TimbraturaRegistrata list for IdDipendente on the day in DtTimbratura
 * through RestService and flags whether the list is empty. Both inputs are set from outside and
 * read when RefreshCommand runs; no busy flag is raised here.
 */
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.ViewModels
{
    public class RiepilogoTimbratureViewModel : INotifyPropertyChanged
    {
        private bool _isEmpty;
        private List<TimbraturaRegistrata> _lstTimbrature;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }
        public string IdDipendente { get; set; }
        public DateTime DtTimbratura { get; set; }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            set
            {
                if (_isEmpty != value)
                {
                    _isEmpty = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEmpty)));
                }
            }
        }

        public List<TimbraturaRegistrata> LstTimbrature
        {
            get { return _lstTimbrature; }
            set
            {
                _lstTimbrature = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstTimbrature)));
            }
        }

        public RiepilogoTimbratureViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                try
                {
                    // On an exception, the list and IsEmpty keep their earlier values and the
                    // error goes to ErrorHelper.ManageError.
                    LstTimbrature = await new RestService(false).FindRiepilogoTimbrature(IdDipendente, DtTimbratura);
                    // Null and zero-length results both set IsEmpty to true.
                    IsEmpty = LstTimbrature == null || LstTimbrature.Count == 0;
                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
            });
        }
    }
}
