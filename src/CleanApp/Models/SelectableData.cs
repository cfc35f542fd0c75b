/*
 * Internal wrapper that pairs a value of any type with a Selected flag; the two-argument
 * constructor copies Checked into Selected.
 */
namespace DipendenteAppCross.CleanApp.Models
{
    class SelectableData<T>
	{
        public T Data { get; set; }
		public bool Selected { get; set; }

		public SelectableData()
		{

		}

		public SelectableData(T Data, bool Checked)
		{
            this.Data = Data;
		    Selected = Checked;
		}

    }
}
