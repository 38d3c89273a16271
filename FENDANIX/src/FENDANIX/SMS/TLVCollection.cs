using System.Collections;

namespace FENDANIX.SMS
{
	/// <summary>
	/// The optional parameters of a PDU, in wire order.
	/// </summary>
	public class TLVCollection : CollectionBase
	{
		public int Add(TLV value)
		{
			return this.List.Add(value);
		}

		public TLV this[int index]
		{
			get { return (TLV)this.List[index]; }
		}

		/// <summary>
		/// The first parameter with that tag, or null when there is none.
		/// </summary>
		public TLV this[OptionalTags tag]
		{
			get
			{
				foreach (TLV tlv in this.List)
				{
					if (tlv.TagValue == tag)
						return tlv;
				}
				return null;
			}
		}
	}
}
