namespace System
{
	public class MvvmKeyItem : Caliburn.Micro.PropertyChangedBase
	{
		public string PId { get; set; }

		public string Id { get; set; }

		public string Title { get; set; }

		public virtual bool Checked
		{
			get
			{
				// An Id of null, blank or "0" counts as unchecked.
				return !string.IsNullOrWhiteSpace(Id) && Id != "0";
			}
		}

		public int N { get; set; }

		public double Value { get; set; }

		public override string ToString()
		{
			return Title;
		}

		public override int GetHashCode()
		{
			return (this.Id ?? string.Empty).GetHashCode();
		}

		/// <summary>
		/// Compares by Id when it is non-empty, else by Title among items without Id; GetHashCode
		/// uses only Id, so two items without Id but with equal Title get the same hash from the
		/// empty string.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is MvvmKeyItem)
			{
				if(!string.IsNullOrEmpty(this.Id))
				{
					var same = (this.Id == (obj as MvvmKeyItem).Id);
					return same;
				}
				else
				{
					var same = (this.Title == (obj as MvvmKeyItem).Title && string.IsNullOrEmpty((obj as MvvmKeyItem).Id));
					return same;
				}
			}
			return false;
		}
	}

}
