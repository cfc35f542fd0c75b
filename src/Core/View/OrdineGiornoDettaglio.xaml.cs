/*
 * Shows one OrdineDelGiorno as the page's binding context and, while the page is being built,
 * reports to the server that it has been read if it has no read date yet.
 */
using System;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;

namespace DipendenteAppCross.Core.View
{
    public partial class OrdineGiornoDettaglio : BaseContent
    {
        public OrdineDelGiorno Odg { get; set; }

        public OrdineGiornoDettaglio(OrdineDelGiorno Odg)
        {
            InitializeComponent();
            this.Odg = Odg;
            BindingContext = Odg;
            SaveLetturaPubblicazione();
        }

        private async void SaveLetturaPubblicazione()
        {
            //registro la lettura dell'odg non ancora letto
            if (Odg != null && (Odg.DtLettura == null || DateTime.Compare(Odg.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
            {
                // DtLettura is set locally only when the server call returns a result, so a failed
                // report leaves the item unread.
                JsonResult result = await new RestService(false).SaveLetturaPubblicazione(Odg);
                if (result != null)
                {
                    Odg.DtLettura = DateTime.Now;
                }
            }
        }
    }
}
