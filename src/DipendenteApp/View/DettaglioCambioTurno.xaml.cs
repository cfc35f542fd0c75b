/*
 * Shows one shift change request: a label for each detail that has an order of the day, one for
 * each step, and a reply area that is visible only when the open request has a step waiting for
 * this employee's acceptance as substitute. The Conferma and Rifiuta buttons both go through
 * Rispondi, which sends the chosen condition for that step and closes the page when the server
 * answers OK.
 */
using System;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioCambioTurno : BaseContent
    {
        private WrapperRichiestaCambioTurno richiesta;
        private Step stepInAttesa;
        /// <summary>
        /// The employee whose reply is awaited is the one stored as the selected user, read once
        /// when the page is created.
        /// </summary>
        private string IdDipendente = UserPreferences.LoadUserSelected();

        public DettaglioCambioTurno(WrapperRichiestaCambioTurno richiesta)
        {
            InitializeComponent();
            this.richiesta = richiesta;
            BindingContext = richiesta;

            if (richiesta.Dettagli != null)
            {
                foreach (DettaglioRichiestaCambioTurno dettaglio in richiesta.Dettagli)
                {
                    if (dettaglio.OrdineDelGiorno != null)
                    {
                        stackDettagli.Children.Add(new Label { Text = dettaglio.OrdineDelGiorno.FullDescrizione });
                    }
                }
            }

            if (richiesta.Steps != null)
            {
                foreach (Step step in richiesta.Steps)
                {
                    stackSteps.Children.Add(new Label { Text = String.Format("{0:dd/MM/yyyy} {1} {2}", step.DataInserimento, step.NomeUtente, step.Messaggio) });

                    // la richiesta attende la risposta di questo dipendente come sostituto
                    if (!richiesta.FlChiuso && step.CodiceTipoStepRichiesta == TipoStepRichiesta.ACCETTAZIONE_DIPENDENTE_SOSTITUTO
                        && step.CodiceCondizione == CondizioneRichiesta.CREATO && step.IdDipendente == IdDipendente)
                    {
                        // If several steps match, the last one in the list is kept.
                        stepInAttesa = step;
                    }
                }
            }

            // Without a waiting step the reply buttons are hidden, which keeps Rispondi from
            // running with stepInAttesa null.
            stackRisposta.IsVisible = stepInAttesa != null;
        }

        private void Conferma_Clicked(object sender, EventArgs e)
        {
            Rispondi(CondizioneRichiesta.ACCETTO, Properties.Resources.AlertRichiestaCompletata);
        }

        private void Rifiuta_Clicked(object sender, EventArgs e)
        {
            Rispondi(CondizioneRichiesta.RIFIUTO, Properties.Resources.AlertRichiestaRifiutata);
        }

        private async void Rispondi(int CodiceCondizione, string Messaggio)
        {
            // Disabling the reply area blocks a second tap while the call is pending; the finally
            // block re-enables it whatever the outcome.
            stackRisposta.IsEnabled = false;
            try
            {
                WrapperResultRichiesta result = await new RestService(false).FindStepByIdDip(IdDipendente, CodiceCondizione, richiesta.IdRichiesta, stepInAttesa.Id);

                // Only ResultStatus OK confirms and pops the page. Any other status shows the
                // server's message and leaves the page open for a new attempt, and a null result
                // shows nothing.
                if (result != null && result.ResultStatus == WrapperResultRichiesta.OK)
                {
                    await DisplayAlert(Properties.Resources.AlertTitleInfo, Messaggio, "OK");
                    await Navigation.PopAsync();
                }
                else if (result != null)
                {
                    await DisplayAlert(Properties.Resources.AlertTitleAttenzione, result.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ManageError(ex);
            }
            finally
            {
                stackRisposta.IsEnabled = true;
            }
        }
    }
}
