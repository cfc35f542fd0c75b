using System.Threading.Tasks;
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
            Assert.IsType<MainPage>(a.App.MainPage);
            await a.AttendiPagina<HomePage>();
        }
    }
}
