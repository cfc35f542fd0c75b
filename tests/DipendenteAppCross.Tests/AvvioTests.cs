/*
 * Start-up tests. Without activation the app shows a LoginPage built from its XAML. An activated
 * device opens MainPage and its home page, and an activated device with no saved settings, or
 * whose last product the app does not know, falls back to the login.
 */
using System.Threading.Tasks;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.View;
using Xamarin.Forms;
using Xunit;

namespace DipendenteAppCross.Tests
{
    public class AvvioTests
    {
        [Fact]
        public async Task SenzaAttivazioneApreLoginPageDalSuoXaml()
        {
            // Creating the Ambiente with no credentials leaves the device unactivated.
            await using var a = await Ambiente.Crea();
            a.Avvia();
            var login = await a.AttendiPagina<LoginPage>();
            Assert.NotNull(login.FindByName<Entry>("code"));
            Assert.NotNull(login.FindByName<Entry>("user"));
            Assert.NotNull(login.FindByName<Entry>("password"));
            Assert.Equal(Properties.Resources.TitleAttivazione, login.Title);
        }

        [Fact]
        public async Task DispositivoAttivatoApreIlModulo()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            a.Avvia();
            // Avvia sets MainPage synchronously, so this is checked without waiting.
            Assert.IsType<MainPage>(a.App.MainPage);
            await a.AttendiPagina<HomePage>();
        }

        // Activated, but with no settings, or with a last product the app does not know: the start opens the login.
        [Fact]
        public async Task DispositivoAttivatoSenzaImpostazioniOConProdottoSconosciutoApreIlLogin()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            UserPreferences.SaveSettings(null);
            a.Avvia();
            await a.AttendiPagina<LoginPage>();
            await Ambiente.Attendi(() => UserPreferences.LoadSettings());   // la verifica delle credenziali all'avvio le riscarica
            // Waits for the settings reload and the main thread to go idle before changing the
            // last product, so the restart does not overlap the first start's work.
            await Ambiente.Attendi(() => ThreadPrincipale.Inattivo);
            UserPreferences.SaveUltimoProdottoUsato(CacheConstants.CLEANAPP);
            a.App.SendSleep();
            a.Avvia();
            await a.AttendiPagina<LoginPage>();
        }
    }
}
