/*
 * Side menu of a master-detail shell that routes the user to feature pages. The constructor wires
 * the logout and launcher label taps, gets the NFC service on Android and shows the user's
 * greeting and active company. Each OnAppearing runs SetAbilitazioni, which reads the saved
 * permission codes into the Fl* fields and rebuilds the menu bound to listView, so changed
 * permissions show up the next time the page appears. Picking a menu item creates its page by
 * reflection and swaps the Detail. An NFC text tag opens a clock-in page, checked on the server
 * when online. Logout uploads stored clock-ins before returning to login.
 */
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Poz1.NFCForms.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPage : BaseContent, System.ComponentModel.INotifyPropertyChanged
	{
		public MasterPage()
		{
			InitializeComponent();

			// Each label gets a single-tap recognizer, which is how the logout and launcher
			// actions are triggered.
			lblLogout.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => { OnLabelClicked(); }),
				NumberOfTapsRequired = 1,
			});

			lblLaunchScreen.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => { OnLauncherScreen(); }),
				NumberOfTapsRequired = 1,
			});

			// The NFC service is resolved only on Android; on other platforms device stays null.
			if (Device.RuntimePlatform == Device.Android)
			{
				device = DependencyService.Get<INfcForms>();
			}

			User user = UserPreferences.LoadUserInformation();

			if (user != null)
				textTitolo.Text = DipendenteAppCross.Properties.Resources.LblCiao + " " + user.Nome + " " + user.Cognome;

			if (user != null)
			{
				if (user.LstSoggetti != null)
				{
					// Every active subject overwrites textAzienda, so if several are active the
					// last one in the list is shown.
					foreach (SoggettoAssociato soggetto in user.LstSoggetti)
					{
						if (soggetto.FlAttivo)
						{
							textAzienda.Text = soggetto.NomeAzienda;
						}
					}
				}
			}

			// The field starts as null, so this gives an empty list until OnAppearing replaces it
			// with the built menu.
			if (lst == null)
			{
				lst = new List<MasterPageItem>();
			}
		}

		// Leggo il tag, se presente utilizzo l'api per verificarne l'esistenza
		protected override async void HandleNewTag(object sender, NfcFormsTag e)
		{
			// The method is async void, so the catch below is the only place errors from the
			// awaited calls are handled.
			try
			{
				// The decoded text is kept in Tagletto and passed as the service code to the
				// clock-in pages.
				Tagletto = ReadNDEFMEssage(e.NdefMessage);

				if (!string.IsNullOrEmpty(Tagletto))
				{
					ConfigurazioneApp app = UserPreferences.LoadConfigurazioneApp();
					// With no saved configuration or an empty endpoint, a non-empty tag is ignored
					// without any message.
					if (app != null && Core.Utility.GeneralUtil.isFilledString(app.EndPoint))
					{
						//Verifico se il dispositivo è online oppure no
						Uri myUri = new Uri(app.EndPoint);
						string host = myUri.Host;
						// The online branch asks the server whether the code exists, and the
						// offline branch skips that check.
						bool IsConnected = CrossConnectivity.Current.IsConnected;
						if (IsConnected)
						{
							RestService api = new RestService(false);
							bool esiste = await api.VerificaEsistenzaNumeroServizio(Tagletto);
							if (esiste)
							{
								MasterDetailPage masterDetPage = Application.Current.MainPage as MasterDetailPage;
								// The clock-in page gets the Extra and automatic shift change
								// flags as last set by SetAbilitazioni.
								DipendenteAppCross.Quasato.View.TimbratureQuasato page = new DipendenteAppCross.Quasato.View.TimbratureQuasato(Tagletto, FlAbilitaExtra, FlAbilitaCambioTurnoAutomatico);
								// MainPage must be a MasterDetailPage; otherwise the as-cast gives
								// null, this line throws and the error ends up in the catch.
								masterDetPage.Detail = new NavigationPage(page);
								masterDetPage.IsPresented = false;
							}
							else
							{
								await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione, "Codice servizio inesistente", "OK");
							}
						}
						else
						{
							// Offline, the user is warned and the code is accepted unchecked by
							// opening the offline clock-in page with it.
							await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione, "Non è stato possibile raggiungere il server, l'operazione proseguirà ma non sarà possibile verificare l'esistenza del codice del servizio!", "OK");
							MasterDetailPage masterDetPage = Application.Current.MainPage as MasterDetailPage;
							TimbratureOffline page = new TimbratureOffline(Tagletto);
							masterDetPage.Detail = new NavigationPage(page);
							masterDetPage.IsPresented = false;
						}
					}
				}
				else
				{
					// An empty result covers both an unreadable tag and one with no text.
					await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleInfo, DipendenteAppCross.Properties.Resources.LblNoTimbratura, "OK");
					return;
				}
			}
			catch (Exception ex)
			{
				// Errors are written to the local log table for the selected user and are not
				// shown on screen.
				LogExeptionApp app = Core.Utility.GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), ex.ToString());
				bool flInserito = Core.Utility.DbHelper.InsertLogExeption(app);
			}
		}

		/// <summary>
		/// Decodes the first record of an NDEF message as an NFC Forum Text record and returns ""
		/// when there is no message, no record or no payload.
		/// </summary>
		private string ReadNDEFMEssage(NdefLibrary.Ndef.NdefMessage message)
		{
			string testo ="";

			if (message != null && message.Count > 0)
			{
				byte[] payload = message.ElementAt(0).Payload;

				if (payload != null)
				{
					// Bit 7 of the status byte selects the encoding: 0 means UTF-8, 1 means
					// UTF-16.
					string textEncoding = ((payload[0] & 128) == 0) ? "UTF-8" : "UTF-16";

					// Bits 0–5 hold the language code length; bit 6 is masked out.
					int languageCodeLength = payload[0] & 0x3F;

					// The text starts after the status byte and the language code. Example:
					// payload 0x02,'e','n','A','B','C' gives length 2, so GetString(payload, 3, 3)
					// returns "ABC". UTF-16 is read big-endian.
					testo = (textEncoding == "UTF-8" ? System.Text.Encoding.UTF8 : System.Text.Encoding.BigEndianUnicode).GetString(payload, languageCodeLength + 1, payload.Length - languageCodeLength - 1);
				}
			}

			return testo;
		}

		private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Every selection resets the saved date range to today at midnight, even one that is
			// then ignored.
			DateTime dtInizio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
			UserPreferences.SaveDataInizio(dtInizio);
			UserPreferences.SaveDataFine(dtInizio);

			var item = e.SelectedItem as MasterPageItem;
			// Clearing SelectedItem at the end fires this handler again with a null item, which
			// this check stops. Disabled items are ignored as well.
			if (item == null || (item != null && !item.FlAbilitato))
				return;
			// Section headers have no TargetType, so tapping them does nothing.
			if (item.TargetType == null)
				return;

			MasterDetailPage masterDetPage = Application.Current.MainPage as MasterDetailPage;
			// The target type needs a parameterless constructor for Activator.CreateInstance.
			Page page = Activator.CreateInstance(item.TargetType) as Page;

			if (page is ContentPage)
			{
				try
				{
					//Controllo se siamo OFFLINE e in tal caso visualizziamo solo la pagina delle Timbrature Offline
					if (page is DipendenteAppCross.View.Timbrature)
					{
						ConfigurazioneApp app = UserPreferences.LoadConfigurazioneApp();
						if (app != null && Core.Utility.GeneralUtil.isFilledString(app.EndPoint))
						{
							Uri myUri = new Uri(app.EndPoint);
							string host = myUri.Host;
							bool IsConnected = CrossConnectivity.Current.IsConnected;
							if (IsConnected)
							{
								masterDetPage.Detail = new NavigationPage(page);
							}
							else
							{
								masterDetPage.Detail = new NavigationPage(new TimbratureOffline());
							}
						}
					}
					else
					{
						masterDetPage.Detail = new NavigationPage(page);
					}
				}
				catch (Exception ex)
				{
					Core.Utility.ErrorHelper.ManageError(ex);
				}

			}
			else
			{
				// Pages that are not ContentPage become the Detail directly, without a
				// NavigationPage.
				masterDetPage.Detail = page;
			}

			// The menu is closed and the selection cleared, so the same item can be picked again.
			masterDetPage.IsPresented = false;

			((ListView)sender).SelectedItem = null;
		}

		public void SetTextAzienda(string txt)
		{
			textAzienda.Text = txt;
		}

		/// <summary>
		/// Write-only: it shows or hides just the launcher label, not the page.
		/// </summary>
		public bool IsVisible
		{
			set
			{
				lblLaunchScreen.IsVisible = value;
			}
		}

		/// <summary>
		/// Logout path. Any locally stored clock-ins are uploaded first, and the rest runs only
		/// after that upload finishes.
		/// </summary>
		async void OnLabelClicked()
		{
			List<TimbraturaDipendente> LstTimbrature = Core.Utility.DbHelper.SelectTimbrature();

			if (Core.Utility.GeneralUtil.IsFilledList(LstTimbrature))
			{
				RestService api = new RestService(false);
				await api.SaveTimbratureDipendente(LstTimbrature);
			}

			// The LOGOUT event is logged before ScaricaEventiLog runs.
			LogApp app = Core.Utility.GeneralUtil.GetLogApp(UserPreferences.LoadUserSelected(), "LOGOUT");
			bool flInserito = Core.Utility.DbHelper.InsertLogApp(app);

			ScaricaEventiLog();

			Core.ViewModels.HomePageViewModel.Current.IsLoaded = "Scaricamento in corso...";
			// Replacing MainPage drops this whole master-detail shell.
			Application.Current.MainPage = new NavigationPage(new LoginPage());

			CrossFirebasePushNotification.Current.UnregisterForPushNotifications();

			// The cache is cleared last, after the steps above have read the selected user and
			// settings.
			UserPreferences.SvuotaCache();
        }
		
		protected override void OnAppearing()
		{
			// The menu is rebuilt before the base class runs its own appearing logic.
			SetAbilitazioni();

			base.OnAppearing();
		}

		private void OnLauncherScreen()
		{
			// The last used product is cleared before the launcher page is shown.
			UserPreferences.DeleteUltimoProdottoUsato();
			Application.Current.MainPage = new NavigationPage(new LauncherPage());
		}

		private void SetAbilitazioni()
		{
			// With no saved settings, the flags keep their current values, which are the field
			// defaults the first time.
			WrapperConfigurazioneApp Settings = UserPreferences.LoadSettings();

			if (Settings != null && Settings.LstFunzioni != null && Settings.LstFunzioni.Count > 0)
			{
				// Codes are matched exactly. If a code appears twice, the last entry wins, and
				// codes not listed leave their flag unchanged.
				foreach (AbilitaFunzione abilita in Settings.LstFunzioni)
				{
					//Assenze
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE5))
					{
						FlAbilitaAssenze = abilita.FlAbilitato;
					}

					//Cambio Turno
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE6))
					{
						FlAbilitaCambioTurno = abilita.FlAbilitato;
					}

					//Timbrature
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE4))
					{
						FlAbilitaTimbrature = abilita.FlAbilitato;
					}

					//Doc Amministrativi
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.HR15))
					{
						FlDocumentiAmministrativi = abilita.FlAbilitato;
					}

					//OPE1 - Abilita Extra
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE1))
					{
						FlAbilitaExtra = abilita.FlAbilitato;
					}

					//OPE2 - Cambio Turno Automatico
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE2))
					{
						FlAbilitaCambioTurnoAutomatico = abilita.FlAbilitato;
					}

					//OPE18 - Caricamento prestazione da HomePage
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE18))
					{
						FlAbilitaCaricamentoHomePage = abilita.FlAbilitato;
					}

					//OPE19 - Visualizza Storico Timbrature
					if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE19))
					{
						FlVisualizzaStoricoTimbrature = abilita.FlAbilitato;
					}
				}
			}

			MasterPageItem homepage = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleHomePage,
				IconSource = "md-home",
				TargetType = typeof(HomePage),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			MasterPageItem bacheca = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleBacheca,
				IconSource = "md-library-books",
				TargetType = typeof(Bacheca),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			// Section header: it has no icon or target, uses bold text and has Visibile false.
			MasterPageItem AreaOperativa = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleAreaOperativa,
				IconSource = null,
				TargetType = null,
				FontAttribute = FontAttributes.Bold,
				Visibile = false,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			MasterPageItem ODG = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleODG,
				IconSource = "md-assignment",
				TargetType = typeof(DipendenteAppCross.Core.View.OrdiniDelGiorno),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			// Gated items are left out of the list when their flag is false, not shown disabled,
			// so their FlAbilitato is true whenever they appear.
			MasterPageItem Assenze = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleAssenze,
				IconSource = "md-local-hospital",
				TargetType = typeof(GestioneAssenzePaginate),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = FlAbilitaAssenze,
			};

			MasterPageItem CambioTurno = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleCambioTurno,
				IconSource = "md-compare-arrows",
				TargetType = typeof(CambioTurno),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = FlAbilitaCambioTurno,
			};

			MasterPageItem Timbrature = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleTimbrature,
				IconSource = "md-credit-card",
				TargetType = typeof(DipendenteAppCross.View.Timbrature),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = FlAbilitaTimbrature,
			};

			MasterPageItem AreaAmministrativa = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleAreaAmministrativa,
				IconSource = null,
				TargetType = null,
				FontAttribute = FontAttributes.Bold,
				Visibile = false,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			MasterPageItem Anagrafica = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleAnagrafica,
				IconSource = "md-face",
				TargetType = typeof(Anagrafica),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			MasterPageItem ModTurnazione = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleModalitaTurnazione,
				IconSource = "md-receipt",
				TargetType = typeof(ModalitaTurnazione),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			MasterPageItem DocAmministrativi = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleDocAmministrativi,
				IconSource = "md-insert-drive-file",
				TargetType = typeof(DocumentiPersonali),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = FlDocumentiAmministrativi,
			};

			MasterPageItem ListaEventi = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleScadenziario,
				IconSource = "md-alarm-on",
				TargetType = typeof(DipendenteAppCross.View.Scadenzario),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			MasterPageItem Impostazioni = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleImpostazioni,
				IconSource = "md-settings",
				TargetType = typeof(DipendenteAppCross.Core.View.Impostazioni),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			// Always enabled, but added only when FlVisualizzaStoricoTimbrature is set.
			MasterPageItem RiepilogoTimbrature = new MasterPageItem()
			{
				Title = DipendenteAppCross.Properties.Resources.TitleRiepilogoTimb,
				IconSource = "md-credit-card",
				TargetType = typeof(RiepilogoTimbrature),
				Visibile = true,
				Padding = new Thickness(0, 10, 0, 10),
				RowHeight = 45,
				FlAbilitato = true,
			};

			// The order of the Add calls is the menu order. With default flags and no settings
			// there are 13 rows: home, bacheca, header, ODG, assenze, cambio turno, timbrature,
			// header, anagrafica, turnazione, documents, scadenzario, impostazioni.
			lst = new List<MasterPageItem>();
			lst.Add(homepage);
			lst.Add(bacheca);
			lst.Add(AreaOperativa);
			lst.Add(ODG);

			if (FlAbilitaAssenze)
				lst.Add(Assenze);
			if (FlAbilitaCambioTurno)
				lst.Add(CambioTurno);
			if (FlAbilitaTimbrature)
				lst.Add(Timbrature);

			if (FlVisualizzaStoricoTimbrature)
				lst.Add(RiepilogoTimbrature);

			lst.Add(AreaAmministrativa);
			lst.Add(Anagrafica);
			lst.Add(ModTurnazione);

			if (FlDocumentiAmministrativi)
				lst.Add(DocAmministrativi);

			lst.Add(ListaEventi);
            lst.Add(Impostazioni);

            // A new list instance is bound on each call, so the ListView shows the rebuilt menu.
            listView.ItemsSource = lst;
		}

		private List<MasterPageItem> lst = null;
		/// <summary>
		/// Set only on Android in the constructor.
		/// </summary>
		private readonly INfcForms device;
		/// <summary>
		/// The defaults apply until the saved settings contain the matching code.
		/// </summary>
		private bool FlAbilitaCambioTurno = true;
		private bool FlAbilitaAssenze = true;
		private bool FlAbilitaTimbrature = true;
		private bool FlAbilitaOffline = false;
		private bool FlDocumentiAmministrativi = true;
		/// <summary>
		/// Passed to the clock-in page opened from an NFC tag, together with
		/// FlAbilitaCambioTurnoAutomatico.
		/// </summary>
		private bool FlAbilitaExtra = true;
		private bool FlAbilitaCambioTurnoAutomatico = false;
		private bool FlAbilitaCaricamentoHomePage = true;
		private bool FlVisualizzaStoricoTimbrature = false;

		/// <summary>
		/// Text of the last NFC tag read, or "" if it could not be decoded.
		/// </summary>
		string Tagletto;
	}
}
