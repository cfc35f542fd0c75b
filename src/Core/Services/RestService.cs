using System;
using System.Text;
using System.Net;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using DipendenteAppCross.Core.Utility;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using System.Linq;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.Core.Interface;
using Plugin.FirebasePushNotification;
using DipendenteAppCross.Quasato.Models;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Quasato.View;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.Core.ViewModels;

namespace DipendenteAppCross.Core.Services
{
    public class RestService
    {
#if DEBUG
        public IDataStorage dataStorage;
#endif
        /// <summary>
		/// The _client used to communicate
		/// </summary>
		protected HttpClient client;
        LoginViewModel loginModel = null;

        public RestService(bool FlConduit = false)
        {
            var nativeHandler = new ModernHttpClient.NativeMessageHandler()
            {
                Timeout = TimeSpan.FromMilliseconds(60000)
            };
            client = new HttpClient(nativeHandler);

            client.DefaultRequestHeaders.Add("MELVANEX-PRODUCT", "DipendenteApp");

            string creds = null;
            if (!FlConduit)
            {
                ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
                client.MaxResponseContentBufferSize = Constants.MAX_RESPONSE_CONTENT_BUFFER_SIZE;
                    if (UserInfo != null && !string.IsNullOrEmpty(UserInfo.Username) && !string.IsNullOrEmpty(UserInfo.Password))
                    {
                        creds = String.Format("{0}:{1}", UserInfo.Username, UserInfo.Password);
                    }
                if (creds != null)
                {
                    var cred = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(creds));
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", cred);
                }
				if (UserInfo != null && !string.IsNullOrEmpty(UserInfo.Tenant))
				{
					client.DefaultRequestHeaders.Add("tenant", UserInfo.Tenant);
				}
            }
        }

        private async Task<HttpResponseMessage> connectAsync(Uri uri, StringContent contenuto, string tipoChiamata)
        {
            HttpResponseMessage response = null;
            try
            {
                if (contenuto != null)
                {
                    switch (tipoChiamata)
                    {
                        case "POST":
                            response = await client.PostAsync(uri, contenuto);
                            break;
                        case "PUT":
                            response = await client.PutAsync(uri, contenuto);
                            break;
                    }
                }
                else
                {
                    switch (tipoChiamata)
                    {
                        case "DELETE":
                            response = await client.DeleteAsync(uri);
                            break;
                        case "SYNC":
                            response = await client.GetAsync(uri);
                            break;
                    }
                }

                if (response != null &&
                    response.Content != null)
                {
                    if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        //MENSAGEM ALERT DA USERNAME E PASSWORD INCORRETA
                        string messageError = Properties.Resources.AlertUserPassNonValidi;
                        if (response.Content != null)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            Debug.WriteLine(content);
                            ApiError api = JsonHelper.FromJson<ApiError>(content);
                            if (api != null && api.Message.isFilledString())
                            {
                                if (api.Message.Equals("User account is locked"))
                                {
                                    messageError = Properties.Resources.LblUserNotValid;
                                }
                            }
                        }
                        UserPreferences.DeleteConfigurazioneApp();
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, messageError, "OK");
                        if (!(Xamarin.Forms.Application.Current.MainPage is LoginPage))
                        {
                            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginPage());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogExeptionApp app = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), e.ToString());
                bool flInserito = DbHelper.InsertLogExeption(app);
            }
            return response;
        }

        public async Task<DipendenteApp.Models.Dipendente> FindInfoDipendenteByIdDipendente(string idDipendente)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"dipendenti/findInfoDipendenteByIdDipendente?idDipendente={idDipendente}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                return JsonHelper.FromJson<DipendenteApp.Models.Dipendente>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return null;
        }

        public async Task<ConfigurazioneApp> AttivazioneApp(string chiaveAttivazione, LoginViewModel viewModel)
        {
            if (viewModel != null)
            {
                loginModel = viewModel;
            }

            var uri = new Uri(string.Format($"{Constants.CONDUIT.ADDRESS}/Conduit/endpoints?chiaveAttivazione={chiaveAttivazione}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(content))
                {
                    EndpointInfo endPointInfo = JsonHelper.FromJson<EndpointInfo>(content);
                    if (endPointInfo != null)
                    {
						ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
						if (UserInfo != null)
						{
							UserInfo.EndPoint = endPointInfo.Endpoint;
							if (!string.IsNullOrEmpty(endPointInfo.Tenant))
								UserInfo.Tenant = endPointInfo.Tenant;
							UserPreferences.SaveConfigurazioneApp(UserInfo);
                            new RestService(false).VerificaVersioneBackend(viewModel);
						}

                        return UserInfo;
                    }
                    else
                    {
                        loginModel.IsLoading = false;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertNoConduitRow, "OK");
                    }
                }
                else
                {
                    loginModel.IsLoading = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertAttivazioneKO, "OK");
                }
            }
            else if (response == null)
            {
                loginModel.IsLoading = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return null;
        }


        public async void VerificaVersioneBackend(LoginViewModel viewModel)
        {
            if (viewModel != null)
            {
                loginModel = viewModel;
            }

            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"public/application-info"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                ApplicationInfo ai = JsonHelper.FromJson<ApplicationInfo>(content);
                await IsProdottoAttivo();
            }
            else if (response == null)
            {
                loginModel.IsLoading = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
        }

        public async Task<string> GetLastVersionEPW()
        {
            string content = null;
            string url = $"{Constants.CONDUIT.ADDRESS}/MOBILE_APPS/versioniEpw2.txt?T=" + GeneralUtil.GetDateToday().ToLongTimeString();
            var uri = new Uri(string.Format(url));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                content = await response.Content.ReadAsStringAsync();
            }
            return content;
        }

        public async Task<string> GetLastVersion(string versionEPW)
        {
            string content = null;
            string url = $"{Constants.CONDUIT.ADDRESS}/MOBILE_APPS/" + versionEPW + "/DIPENDENTE_APP/versione.txt?T=" + GeneralUtil.GetDateToday().ToLongTimeString();
            var uri = new Uri(string.Format(url));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                content = await response.Content.ReadAsStringAsync();
            }
            return content;
        }

        public async Task<bool> IsProdottoAttivo()
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            bool attiva = false;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"apps/search?codiceApp={Core.Models.MobileApp.DIPENDENTE_APP_XAMARIN}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                attiva = JsonHelper.FromJson<bool>(content);
                if (attiva)
                {
                    await FindUserByCredentials();
                }
                else {
                    UserPreferences.DeleteConfigurazioneApp();
                    loginModel.IsLoading = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, "Prima di effettuare la login verificare l'attivazione del prodotto con la propria azienda di appartenenza!", "OK");
                }
            }
            else if (response == null)
            {
                loginModel.IsLoading = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return attiva;
        }

        public async Task<Core.Models.User> FindUserByCredentials()
        {
			bool quasatoAttivo = false;
            bool dipAppAttiva = false;
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            DatiDipendente dati = new DatiDipendente();
            if (UserInfo != null)
            {
                dati.User = UserInfo.Username;
                dati.Password = UserInfo.Password;

                string jsonUser = JsonHelper.ToJson(dati);
                StringContent post = new StringContent(jsonUser, Encoding.UTF8, "application/json");
                var uri = new Uri(string.Format(UserInfo.EndPoint + $"dipendenti/findUserByCredentialsPost", post));
                var response = await connectAsync(uri, post, "POST");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    Core.Models.User utente = JsonHelper.FromJson<Core.Models.User>(content);
                    if (utente != null)
                    {
						UserInfo.UtenteDispositivo = utente.Id;
						UserPreferences.SaveConfigurazioneApp(UserInfo);
                        bool flNessunSoggettoAttivo = true;
                        if(GeneralUtil.IsFilledList(utente.LstSoggetti))
                        {
                            foreach(SoggettoAssociato soggetto in utente.LstSoggetti)
                            {
                                if (soggetto.FlAttivo)
                                {
                                    flNessunSoggettoAttivo = false;
                                    UserPreferences.SaveUserSelected(soggetto.IdDipendente);
                                    UserPreferences.SaveNumBadgeSelected(soggetto.NumBadge);
                                    await ConfigurationSettings(soggetto.IdDipendente);
                                    break;
                                }
                            }
                            if (flNessunSoggettoAttivo)
                            {
                                UserPreferences.SaveUserSelected(utente.LstSoggetti.ElementAt(0).IdDipendente);
                                UserPreferences.SaveNumBadgeSelected(utente.LstSoggetti.ElementAt(0).NumBadge);
                                await ConfigurationSettings(utente.LstSoggetti.ElementAt(0).IdDipendente);
                            }

                        } else {
                            if (utente.Username != null && !utente.Username.Contains("Ws")) {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, "NESSUN SOGGETTO ASSOCIATO ALL'UTENTE", "OK");
                            }
                        }
                    }
                    UserPreferences.SaveUserInformation(utente);
                    //android or ios specific method           
                    string deviceId = DependencyService.Get<IDeviceInterface>().GetIdentifier();

                    string token = UserPreferences.LoadToken();
                    if (!token.isFilledString())
                    {
                        CrossFirebasePushNotification.Current.Subscribe("general");
                        CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                        {
#if DEBUG
                            System.Diagnostics.Debug.WriteLine("TOKEN REC: " + p.Token);
#endif
                            if (p != null && !string.IsNullOrEmpty(p.Token))
                            {
                                UserPreferences.SaveTokenFCM(p.Token);
                            }
                        };
                        token = CrossFirebasePushNotification.Current.Token;
                    }
                    ResultNotificaPush resultNotifica = await SaveRegisterNotifichePush(token, deviceId);

                    loginModel.IsLoading = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo, Properties.Resources.AlertAttivazioneOK, "OK");
                    await CrossFirebasePushNotification.Current.RegisterForPushNotifications();

                    LogApp app = GeneralUtil.GetLogApp(UserPreferences.LoadUserSelected(),"LOGIN");
                    DbHelper.InsertLogApp(app);

                    WrapperConfigurazioneApp apps = UserPreferences.LoadSettings();
                    if (apps != null && apps.LstFunzioni != null && apps.LstFunzioni.Count > 0)
                    {
                        foreach(AbilitaFunzione item in apps.LstFunzioni)
                        {
                            if(item.TipoAbilitazione.Codice.Equals(CacheConstants.CONFPAI))
                            {
                                quasatoAttivo = item.FlAbilitato;
                            }
                            if(item.TipoAbilitazione.Codice.Equals(CacheConstants.CONFDIP))
                            {
                                dipAppAttiva = item.FlAbilitato;
                            }
                        }

                        if (quasatoAttivo && dipAppAttiva)
                        {
                            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LauncherPage());
                        } else if (quasatoAttivo && !dipAppAttiva) {
                            Xamarin.Forms.Application.Current.MainPage = new MainPageQuasato(false);
                        } else if (!quasatoAttivo && dipAppAttiva) {
                            Xamarin.Forms.Application.Current.MainPage = new DipendenteApp.View.MainPage(false);
                        } else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, "VERIFICARE LA CONFIGURAZIONE DEL PRODOTTO", "OK");
                        }
                    }
                }
                else if(response == null)
                {
                    loginModel.IsLoading = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertLoadDipKO, "OK");
                }
                else
                {
                    loginModel.IsLoading = false;
                }
            }       
            return null;
        }
        
        public async Task<List<DipendenteApp.Models.Documento>> FindDocumentiByIdDipendente(string IdDipendente)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<DipendenteApp.Models.Documento> lstDocumenti = null;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"documenti/findDocumentiByIdDipendente?idDipendente={IdDipendente}&pageNumber={0}&numElementForPage={0}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstDocumenti = JsonHelper.FromJson<List<DipendenteApp.Models.Documento>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstDocumenti;
        }
        

        public async Task<List<DocumentoPersonale>> FindBustePaga(string IdDipendente, DateTime dtInizio, bool ShowErrorMessage)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<DocumentoPersonale> lstDocumenti = null;
            var DtMin = (long)(dtInizio - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var DtMax = (long)(new DateTime(dtInizio.Year, 12, 31, 23, 59, 59) - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"documenti/findBustePaga?idDipendente={ IdDipendente}&dataMin={DtMin}&dataMax={DtMax}&pageNumber={0}&numElementForPage={0}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstDocumenti = JsonHelper.FromJson<List<DocumentoPersonale>>(content);
            }
            else if (response == null && ShowErrorMessage)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstDocumenti;
        }

        public async Task<DocumentoPersonale> FindDocumentoById(string IdDocumento)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            DocumentoPersonale documento = null;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"documenti/findDocumentoDipendenteById?idDocumento={IdDocumento}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                documento = JsonHelper.FromJson<DocumentoPersonale>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return documento;
        }

        public async Task<List<OrdineDelGiorno>> FindOdgNonGestiti(string NumeroServizio)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<OrdineDelGiorno> lstOdgNonGestiti = null;
            Uri uri = null;
            try
            {
                uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/non-gestiti-quasato?codiceServizio={NumeroServizio}"));
            }
            catch (Exception e)
            {
                ErrorHelper.ManageError(e);
                LogExeptionApp app = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), e.ToString());
                bool flInserito = DbHelper.InsertLogExeption(app);
            }
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstOdgNonGestiti = JsonHelper.FromJson<List<OrdineDelGiorno>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstOdgNonGestiti;
        }

        public async Task<JsonResult> FindDocumentoByIdPubblicazione(string IdPubblicazione, int tipoDoc)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            JsonResult result = null;

            var uri = new Uri(string.Format(UserInfo.EndPoint + $"documenti/findDocumentoByIdPubblicazione?idPubblicazione={IdPubblicazione}&tipoDocumento={tipoDoc}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                string content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                result = JsonHelper.FromJson<JsonResult>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return result;
        }
        //Richieste di assenza
        public async Task<List<DipendenteApp.Models.Assenza>> FindTipoAssenze()
        {

			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
			var uri = new Uri(string.Format(UserInfo.EndPoint + $"assenze/findTipiAssenza"));
            List<DipendenteApp.Models.Assenza> lstTipiAssenze = null;
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstTipiAssenze = JsonHelper.FromJson<List<DipendenteApp.Models.Assenza>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstTipiAssenze;
        }

        public async Task<GeneralResult> SaveRichiestaAssenza(RichiestaAssenza richiestaAssenza)
        {
            GeneralResult result = null;
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();

            if (richiestaAssenza != null)
            {
                var json = JsonHelper.ToJson(richiestaAssenza);
                Debug.WriteLine(json);
                var uri = new Uri(UserInfo.EndPoint + "assenze/saveRichiestaAssenza");
                StringContent post = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await connectAsync(uri, post, "POST");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<GeneralResult>(content);
                }
                else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }
            return result;
        }
		
        public async Task<GeneralResult> SaveRimandaOdg(OrdineDelGiorno odg)
        {
            GeneralResult result = null;
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();

            if (odg != null)
            {
                var json = JsonHelper.ToJson(odg);
                Debug.WriteLine(json);
                var uri = new Uri(UserInfo.EndPoint + "odgs/rimanda-odg-quasato?odg={0}");
                StringContent post = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await connectAsync(uri, post, "POST");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<GeneralResult>(content);
                }
                else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }
            return result;
        }

        public async Task<JsonResult> SaveLetturaPubblicazione(OrdineDelGiorno Odg)
        {
            JsonResult result = null;
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();

            if (Odg != null)
            {
                var json = JsonHelper.ToJson(Odg);
                Debug.WriteLine(json);
                var uri = new Uri(UserInfo.EndPoint + $"odgs/saveLetturaPubblicazioneById");
                StringContent put = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await connectAsync(uri, put, "PUT");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<JsonResult>(content);
                } else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }
            return result;
        }

        public async Task<List<NotificaScadenza>> FindScadenze(string IdDipendente, string TipoScadenza)
        {
            List<NotificaScadenza> result = null;
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            if (!string.IsNullOrEmpty(IdDipendente) && !string.IsNullOrEmpty(TipoScadenza))
            {
                var uri = new Uri(string.Format(UserInfo.EndPoint + $"scadenze/findScadenze?idDipendente={IdDipendente}&tipoScadenza={TipoScadenza}"));
                var response = await connectAsync(uri, null, "SYNC");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<List<NotificaScadenza>>(content);
                    return result;
                }
                else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }
            return result;
        }

        //Operatività
        public async Task<List<Turno>> FindOperativitaDipendente(string IdDipendente)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<Turno> lstTurni = null;

            var uri = new Uri(string.Format(UserInfo.EndPoint + $"turni/findOperativitaDipendenteByIdDipendente?idDipendente={IdDipendente}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstTurni = JsonHelper.FromJson<List<Turno>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstTurni;
        }
        //Richieste di cambio odg
        public async Task<List<WrapperRichiestaCambioTurno>> FindRiepilogoCambioTurno(string IdDipendente)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<WrapperRichiestaCambioTurno> lstDCambio = null;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/findRiepilogoCambioTurno?idDipendente={IdDipendente}&flOpened={1}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                lstDCambio = JsonHelper.FromJson<List<WrapperRichiestaCambioTurno>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstDCambio;
        }

        public async Task<GeneralResult> SaveRichiestaCambioTurno(RichiestaCambioTurno req)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
			GeneralResult result = null;
            var json = JsonHelper.ToJson(req);
            Debug.WriteLine(json);
            var uri = new Uri(UserInfo.EndPoint + $"odgs/saveRichiestaCambioTurno");
            StringContent post = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await connectAsync(uri, post, "POST");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                result = JsonHelper.FromJson<GeneralResult>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return result;
        }

        //RestService per gli ordini di servizio
        public async Task<List<DipendenteApp.Models.Dipendente>> FindInfoDipendenti(string idNodo, DateTime data)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            var DtMin = (long)(data - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"dipendenti/findInfoDipendenti?idNodo={idNodo}&data={DtMin}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                return JsonHelper.FromJson<List<DipendenteApp.Models.Dipendente>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return null;
        }


        public async Task<WrapperResultRichiesta> FindStepByIdDip(string IdDipendente, int CodiceCondizione, string IdRichiesta, string IdStep)
        {
            WrapperResultRichiesta result = null;
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();

            if (!string.IsNullOrEmpty(IdDipendente) && !string.IsNullOrEmpty(IdRichiesta) )
            {
                var uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/findStepByIdDip?idDipendente={IdDipendente}&idRichiesta={IdRichiesta}&idStep={IdStep}&codiceCondizione={CodiceCondizione}"));
                var response = await connectAsync(uri, null, "SYNC");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<WrapperResultRichiesta>(content);
                    return result;
                }
                else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }
            return result;
        }

        public async Task<GeneralResult> AnnullaNuovaRichiestaAssenza(WrapperRichiestaAssenza RichiestaAssenza)
        {
            GeneralResult result = null;
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();

            var jsonRichiesta = JsonHelper.ToJson(RichiestaAssenza);
            StringContent post = new StringContent(jsonRichiesta, Encoding.UTF8, "application/json");
            if (RichiestaAssenza != null)
            {
                var uri = new Uri(string.Format(UserInfo.EndPoint + $"assenze/annullaNuovaRichiestaAssenza", post));
                var response = await connectAsync(uri, post, "POST");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<GeneralResult>(content);
                    return result;
                }
                else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }

            return result;
        }

        public async Task<GeneralResult> SaveAttivitaExtra(AttivitaOdgMobile attivita)
        {
            GeneralResult result = null;
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();

            if (attivita != null)
            {
                var json = JsonHelper.ToJson(attivita);
                Debug.WriteLine(json);
                var uri = new Uri(UserInfo.EndPoint + $"attivita/saveAttivitaExtra");
                StringContent put = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await connectAsync(uri, put, "PUT");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<GeneralResult>(content);
                }
                else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }
            return result;
        }

        public async Task<OrdineDelGiorno> FindOdgById(string IdOdg)
        {
            OrdineDelGiorno result = null;
            if (!string.IsNullOrEmpty(IdOdg))
            {
				ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
                var uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/findOdgById?idOdg={IdOdg}"));
                var response = await connectAsync(uri, null, "SYNC");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    result = JsonHelper.FromJson<OrdineDelGiorno>(content);
                    return result;
                }
                else if (response == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                }
            }
            return result;
        }

        public async Task<List<AttivitaOdgMobile>> FindAttivitaByIdOdg(string IdOdg)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"attivita/findAttivitaByIdOdg?idOdg={IdOdg}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                return JsonHelper.FromJson<List<AttivitaOdgMobile>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return null;
        }

        public async Task<List<TipoAttivitaMobile>> FindAllAttivita()
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"attivita/findAll"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                return JsonHelper.FromJson<List<TipoAttivitaMobile>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return null;
        }

        public async Task<GeneralResult> SaveOdgExtra(string NumeroServizio, string HhInizio, string HhFine, string Nota, string IdDipendente)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/saveOdgExtra?numeroServizio={NumeroServizio}&hhInizio={HhInizio}&hhFine={HhFine}&nota={WebUtility.UrlEncode(Nota)}&idDipendente={IdDipendente}"));
            var response = await client.GetAsync(uri);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                return JsonHelper.FromJson<GeneralResult>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return null;
        }

        public async Task<List<OrdineDelGiorno>> FindOdgRicerca(DateTime DataInizio, DateTime DataFine, string Descrizione, bool flEscludiAnnullati, bool flCaricaOdgByDtPaghe, string SortingField)
        {
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<OrdineDelGiorno> lstOdg = null;
            var DtMin = (long)(DataInizio - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var DtMax = (long)(DataFine - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/findOdgRicerca?dataMin={DtMin}&dataMax={DtMax}&descrizione={WebUtility.UrlEncode(Descrizione)}&flEscludiAnnullati={flEscludiAnnullati}&flCaricaOdgByDtPaghe={flCaricaOdgByDtPaghe}&sortingField={SortingField}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstOdg = JsonHelper.FromJson<List<OrdineDelGiorno>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstOdg;
        }

        public async Task<ResultNotificaPush> SaveRegisterNotifichePush(string tokenDevice, string serialDevice)
        {
            ResultNotificaPush result = null;
			try
			{
				ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
				Uri uri = null;
				if(UserInfo != null){
					uri = new Uri(string.Format(UserInfo.EndPoint + $"notifiche/saveRegisterNotifichePush?idUtente={UserInfo.UtenteDispositivo}&tokenDevice={tokenDevice}&serialDevice={serialDevice}"));
					var response = await connectAsync(uri, null, "SYNC");
					if (response != null && response.IsSuccessStatusCode)
					{
						var content = await response.Content.ReadAsStringAsync();
						Debug.WriteLine(content);
						result = JsonHelper.FromJson<ResultNotificaPush>(content);

					}
					else if (response == null)
					{
						await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
					}
				}
			}
			catch (Exception e)
			{
				ErrorHelper.ManageError(e);
				LogExeptionApp app = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), e.ToString());
				bool flInserito = DbHelper.InsertLogExeption(app);
			}
            return result;
        }
        //restservice dashboard

        /// <summary>
        /// Metodo che richiama il servizio restfull per leggere lo storico degli OdG di un dipendente
        /// </summary>
        /// <param name="IdDipendente">ID del dipendente il cui storico deve essere ritornato con questa operazione</param>
        /// <returns>Un wrapper contenente tutti gli OdG validi</returns>
        public async Task<List<OrdineDelGiorno>> FindOdgByIdDipendente(string IdDipendente, DateTime DataInizio, DateTime DataFine, string NumeroServizio)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<OrdineDelGiorno> lstOdg = null;
            var DtMin = (long)(DataInizio - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var DtMax = (long)(DataFine - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            Uri uri = null;
            try
            {
                uri = new Uri(string.Format(UserInfo.EndPoint +$"odgs/findOdgByIdDipendente?idDipendente={IdDipendente}&dataMin={DtMin}&dataMax={DtMax}&numeroServizio={NumeroServizio}&pageNumber={0}&numElementForPage={0}"));
            }
            catch (Exception e)
            {
                ErrorHelper.ManageError(e);
                LogExeptionApp app = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), e.ToString());
                bool flInserito = DbHelper.InsertLogExeption(app);
            }

            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstOdg = JsonHelper.FromJson<List<OrdineDelGiorno>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
			return lstOdg;
        }

		public async Task<WrapperConfigurazioneApp> ConfigurationSettings(string idDipendente)
		{
			ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
			var uri = new Uri(string.Format(UserInfo.EndPoint + $"profilazione/configurationSettings?idDipendente={idDipendente}"));
			var response = await connectAsync(uri, null, "SYNC");
            WrapperConfigurazioneApp app = null;
			if (response != null && response.IsSuccessStatusCode)
			{
				var content = await response.Content.ReadAsStringAsync();
				Debug.WriteLine(content);
                if (!string.IsNullOrEmpty(content))
                {
                    app = JsonHelper.FromJson<WrapperConfigurazioneApp>(content);
                    UserPreferences.SaveSettings(app);
                }
            }
			return app;
		}

        public async Task<List<string>> SaveTimbratureDipendente(List<TimbraturaDipendente> LstTimbrature)
        {
            List<string> LstID = null;
            try
            {
                ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
                if (LstTimbrature != null && LstTimbrature.Count > 0)
                {
                    var json = JsonHelper.ToJson(LstTimbrature);
                    Debug.WriteLine(json);
                    var uri = new Uri(UserInfo.EndPoint + $"operativo/timbrature/save-list");
                    StringContent post = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await connectAsync(uri, post, "POST");
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        SynchronitationService.getInstance().isSynchronizing = false;
                        var content = await response.Content.ReadAsStringAsync();
                        Debug.WriteLine(content);
                        if (!string.IsNullOrEmpty(content))
                        {
                            LstID = JsonHelper.FromJson<List<string>>(content);
                            DbHelper.DeleteTimbrature(LstID);
                            DbHelper.DeleteOdgExtra();
                        }
                    }
                    else
                    {
                        SynchronitationService.getInstance().isSynchronizing = false;
                    }
                }
            }
            catch (Exception e)
            {
                DbHelper.InsertLogExeption(GeneralUtil.GetLogExeption("nessun dato in cache", e.ToString()));
                SynchronitationService.getInstance().isSynchronizing = false;
            }
            return LstID;
        }

        public async Task<ConfigurazioneProdottoMobile> CheckVersioneApp(string tipoApp)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"public/app-configuration"));
            var response = await connectAsync(uri, null, "SYNC");
            ConfigurazioneProdottoMobile app = null;
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                if (!string.IsNullOrEmpty(content))
                {
                    app = JsonHelper.FromJson<ConfigurazioneProdottoMobile>(content);
                    UserPreferences.SaveVersioneApp(app);
                }
            }
            DependencyService.Get<Interface.IAppVersion>().ControllaAggiornamenti();
            return app;
        }

        public async Task<bool> VerificaEsistenzaNumeroServizio(string codiceServizio)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            bool ret = true;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"timbrature/search-codice-servizio?codiceServizio={codiceServizio}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                ret = JsonHelper.FromJson<bool>(content);
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, "Non è stato possibile raggiungere il server, l'operazione proseguirà ma non sarà possibile verificare l'esistenza del codice del servizio!", "OK");
            }
            return ret;
        }

        public async Task<List<OrdineDelGiorno>> FindOdg(string IdDipendente, DateTime DataInizio, DateTime DataFine, string NumeroServizio, bool flEscludiAnnullati, bool flCaricaOdgByDtPaghe, string SortingField, bool ShowErrorMessage)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<OrdineDelGiorno> lstOdg = null;
            var DtMin = (long)(DataInizio - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var DtMax = (long)(DataFine - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            Uri uri = null;
            try
            {
                uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/findOdg?idDipendente={IdDipendente}&dataMin={DtMin}&dataMax={DtMax}&numeroServizio={NumeroServizio}&pageNumber={0}&numElementForPage={0}&flEscludiAnnullati={flEscludiAnnullati}&flCaricaOdgByDtPaghe={flCaricaOdgByDtPaghe}&sortingField={SortingField}"));
            }
            catch (Exception e)
            {
                ErrorHelper.ManageError(e);
                LogExeptionApp app = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), e.ToString());
                bool flInserito = DbHelper.InsertLogExeption(app);
            }
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstOdg = JsonHelper.FromJson<List<OrdineDelGiorno>>(content);
            }
            else if (response == null && ShowErrorMessage)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstOdg;
        }

        public async Task<List<string>> SaveLogExeption(List<LogExeptionApp> LstLog)
        {
            List<string> LstID = null;
            try
            {

                ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
                if (LstLog != null && LstLog.Count > 0)
                {
                    var json = JsonHelper.ToJson(LstLog);
                    Debug.WriteLine(json);
                    var uri = new Uri(UserInfo.EndPoint + $"public/logs-exceptions");
                    StringContent post = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await connectAsync(uri, post, "POST");
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        Debug.WriteLine(content);
                        if (!string.IsNullOrEmpty(content))
                        {
                            LstID = JsonHelper.FromJson<List<string>>(content);
                            DbHelper.DeleteLog(LstID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GeneralUtil.GetLogExeption("nessun dato in cache", e.ToString());
            }
            return LstID;
        }

        public async Task<Paginatore<WrapperRichiestaAssenza>> FindRiepilogoAssenze(string IdDipendente, int PageNumber, int PageSize)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            Paginatore<WrapperRichiestaAssenza> page = null;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"assenze/findRiepilogoAssenze?idDipendente={IdDipendente}&flOpened={0}&page={PageNumber}&size={PageSize}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                page = JsonHelper.FromJson<Paginatore<WrapperRichiestaAssenza>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return page;
        }

        public async Task<List<string>> SaveLogApps(List<LogApp> LstLog)
        {
            List<string> LstID = null;
            try
            {
                ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
                if (LstLog != null && LstLog.Count > 0)
                {
                    var json = JsonHelper.ToJson(LstLog);
                    Debug.WriteLine(json);
                    var uri = new Uri(UserInfo.EndPoint + $"public/logs");
                    StringContent post = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await connectAsync(uri, post, "POST");
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        Debug.WriteLine(content);
                        if (!string.IsNullOrEmpty(content))
                        {
                            LstID = JsonHelper.FromJson<List<string>>(content);
                            DbHelper.DeleteLogApp(LstID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GeneralUtil.GetLogExeption("nessun dato in cache", e.ToString());
            }
            return LstID;
        }

        public async Task<String> RecoveryPassword(string chiaveAttivazione, RichiestaRecoveryUtente richiestaRecovery, LoginViewModel viewModel)
        {
            if (viewModel != null)
            {
                loginModel = viewModel;
            }
            var uri = new Uri(string.Format($"{Constants.CONDUIT.ADDRESS}/Conduit/endpoints?chiaveAttivazione={chiaveAttivazione}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode && richiestaRecovery != null)
            {
                var content = await response.Content.ReadAsStringAsync();
                string urlRecovery = null;
                if (!string.IsNullOrEmpty(content))
                {
                    EndpointInfo endPointInfo = JsonHelper.FromJson<EndpointInfo>(content);
                    if (endPointInfo != null && endPointInfo.Endpoint.isFilledString())
                    {
                        urlRecovery = endPointInfo.Endpoint;
						richiestaRecovery.Tenant = endPointInfo.Tenant;
                    }
                    else
                    {
                        loginModel.IsLoading = false;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertNoConduitRow, "OK");
                    }
                }
                else
                {
                    loginModel.IsLoading = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertNoConduitRow, "OK");
                }

                if (urlRecovery.isFilledString())
                {
                    var uriRecovery = new Uri(string.Format(urlRecovery + $"users/recovery"));
                    var json = JsonHelper.ToJson(richiestaRecovery);
                    StringContent put = new StringContent(json, Encoding.UTF8, "application/json");
                    response = await connectAsync(uriRecovery, put, "PUT");
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        content = await response.Content.ReadAsStringAsync();
                        Debug.WriteLine(content);
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, content, "OK");
                        loginModel.IsLoading = false;
                    }
                    if (response != null && response.StatusCode.Equals(HttpStatusCode.BadRequest))
                    {
                        if (response.Content != null)
                        {
                            content = await response.Content.ReadAsStringAsync();
                            ApiError api = JsonHelper.FromJson<ApiError>(content);
                            if (api != null && api.Message.isFilledString())
                            {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, api.Message, "OK");
                            }
                            loginModel.IsLoading = false;
                        }
                    }
                    else if (response == null)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
                        loginModel.IsLoading = false;
                    }
                }
            }
            return null;
        }

        public async Task<User> SyncUserLogged()
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();

            DatiDipendente dati = new DatiDipendente();
            if (UserInfo != null)
            {
                dati.User = UserInfo.Username;
                dati.Password = UserInfo.Password;

                string jsonUser = JsonHelper.ToJson(dati);
                StringContent post = new StringContent(jsonUser, Encoding.UTF8, "application/json");
                var uri = new Uri(string.Format(UserInfo.EndPoint + $"dipendenti/findUserByCredentialsPost", post));
                var response = await connectAsync(uri, post, "POST");
                if (response != null && response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(content);
                    Core.Models.User utente = JsonHelper.FromJson<Core.Models.User>(content);
                    if (utente != null)
                    {
						UserInfo.UtenteDispositivo = utente.Id;
						UserPreferences.SaveConfigurazioneApp(UserInfo);
                        bool flNessunSoggettoAttivo = true;
                        if (GeneralUtil.IsFilledList(utente.LstSoggetti))
                        {
                            foreach (SoggettoAssociato soggetto in utente.LstSoggetti)
                            {
                                if (soggetto.FlAttivo)
                                {
                                    flNessunSoggettoAttivo = false;
                                    UserPreferences.SaveUserSelected(soggetto.IdDipendente);
                                    UserPreferences.SaveNumBadgeSelected(soggetto.NumBadge);
                                    await ConfigurationSettings(soggetto.IdDipendente);
                                    break;
                                }
                            }
                            if (flNessunSoggettoAttivo)
                            {
                                UserPreferences.SaveUserSelected(utente.LstSoggetti.ElementAt(0).IdDipendente);
                                UserPreferences.SaveNumBadgeSelected(utente.LstSoggetti.ElementAt(0).NumBadge);
                                await ConfigurationSettings(utente.LstSoggetti.ElementAt(0).IdDipendente);
                            }
                        }                      
                    }
                    UserPreferences.SaveUserInformation(utente);
                }
            }
            return null;
        }

        internal async Task<List<TimbraturaRegistrata>> FindRiepilogoTimbrature(string idDipendente, DateTime dtTimbratura)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            FilterTimbratura filter = new FilterTimbratura();
            List<TimbraturaRegistrata> lstTimbrature = null;
            filter.idDipendente = idDipendente;
            filter.dataMax = dtTimbratura;
            filter.dataMin = dtTimbratura;
            var uri = new Uri(string.Format(UserInfo.EndPoint + $"timbrature/riepilogo-timbrature"));
            var jsonUser = JsonHelper.ToJson(filter);
            StringContent post = new StringContent(jsonUser, Encoding.UTF8, "application/json");
            var response = await connectAsync(uri, post, "POST");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);
                lstTimbrature = JsonHelper.FromJson<List<TimbraturaRegistrata>>(content);
            }
            else if (response == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return lstTimbrature;
        }

        public async Task<ConfigurazioneApp> RecuperoPasswordConduit(string chiaveAttivazione, string mail, LoginViewModel viewModel)
        {
            if (viewModel != null)
            {
                loginModel = viewModel;
            }
            var uri = new Uri(string.Format($"{Constants.CONDUIT.ADDRESS}/Conduit/endpoints?chiaveAttivazione={chiaveAttivazione}"));
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(content))
                {
                    EndpointInfo endPointInfo = JsonHelper.FromJson<EndpointInfo>(content);
                    if (endPointInfo != null)
                    {                 
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(?<=[https]://).*((:\d{0,5})|(?=/easyplanweb))");
                        var match = regex.Match(endPointInfo.Endpoint);
                        if (match.Success)
                        {
                            RichiestaRecoveryUtente utente = new RichiestaRecoveryUtente();
                            utente.Email = mail;
                            utente.ClientRequestAddress = match.Groups[0].Value;
                            await new RestService(true).RecoveryPassword(chiaveAttivazione, utente,loginModel);
                        }
                    }
                    else
                    {
                        loginModel.IsLoading = false;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertNoConduitRow, "OK");
                    }
                }
                else
                {
                    loginModel.IsLoading = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertAttivazioneKO, "OK");
                }
            }
            else if (response == null)
            {
                loginModel.IsLoading = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertServerNonRagg, "OK");
            }
            return null;
        }

        public async Task<List<OrdineDelGiorno>> FindOdg(DateTime DataInizio, DateTime DataFine, string NumeroServizio, string IdDipendente = null,
            bool FlFiltroDipendente = false, string TagLetto = null)
        {
            ConfigurazioneApp UserInfo = UserPreferences.LoadConfigurazioneApp();
            List<OrdineDelGiorno> lstOdg = null;
            var DtMin = (long)(DataInizio - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            var DtMax = (long)(DataFine - MillisecondEpochConverter.EPOCH).TotalMilliseconds;
            Uri uri = null;
            try
            {
                uri = new Uri(string.Format(UserInfo.EndPoint + $"odgs/findOdgQuasato?dataMin={DtMin}&dataMax={DtMax}&numeroServizio={NumeroServizio}&idDipendente={IdDipendente}&flFiltroDipendente={FlFiltroDipendente}&numBadge={TagLetto}"));
            }
            catch (Exception e)
            {
                ErrorHelper.ManageError(e);
                LogExeptionApp app = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), e.ToString());
                bool flInserito = DbHelper.InsertLogExeption(app);
            }
            var response = await connectAsync(uri, null, "SYNC");
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                Debug.WriteLine(content);                
                lstOdg = JsonHelper.FromJson<List<OrdineDelGiorno>>(content);
                if(UserInfo != null && UserInfo.Username != null && UserInfo.Username.Contains("Ws")){
                    //in caso di nfc settato localmente il numbadge
                    if (GeneralUtil.IsFilledList(lstOdg)){
                        UserPreferences.SaveNumBadgeSelected(TagLetto);
                        UserPreferences.SaveUserSelected(lstOdg.ElementAt(0).IdDipendente);
                    }
                }

                HomePageViewModel.Current.IsLoaded = Properties.Resources.LblDownLoaded;
            }else if (response == null)
            {
                HomePageViewModel.Current.IsLoaded = Properties.Resources.LblDownNot;
            }
			return lstOdg;
        }

    }
}
