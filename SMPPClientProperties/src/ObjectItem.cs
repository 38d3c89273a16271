/*
 * Wraps one client record, read from a string-keyed dictionary, as typed properties for
 * component-model UIs such as a property grid. The attributes group visible properties under
 * Russian-named categories and hide RcptID, Name and Discount. The constructor copies every value
 * once, with direct casts. After that the object keeps its own state, and setters change only that
 * state.
 */
namespace SMPPClient.Properties
{
	using System;

	using System.ComponentModel;

	public class ObjectItem
	{
		private int rcptID;

		private string id;

		private string name;

		private string center;

		private string city;

		private string item;

		private string items;

		private bool needtodel;

		private DateTime last_buy;

		private decimal cost;

		private decimal summa;

		private byte discount;

		/// <summary>
		/// Every key must be present and hold exactly the cast type, because these are unboxing
		/// casts. A missing key throws KeyNotFoundException. A boxed long under "id" or an int
		/// under "_discount" throws InvalidCastException. A null value fails for the int, DateTime,
		/// decimal, byte and bool fields but is accepted for the strings.
		/// </summary>
		public ObjectItem(System.Collections.Generic.Dictionary<string, object> objectData)
		{
			// The integer "id" and the string "_id" are different keys; they feed RcptID and ID
			// respectively.
			this.rcptID = (int)objectData["id"];
			this.id = (string)objectData["_id"];
			this.name = (string)objectData["_name"];
			this.center = (string)objectData["_center"];
			this.city = (string)objectData["_city"];
			this.items = (string)objectData["_items"];
			this.last_buy = (DateTime)objectData["_lastbuy"];
			this.item = (string)objectData["_item"];
			this.cost = (decimal)objectData["_cost"];
			this.summa = (decimal)objectData["_summa"];
			this.discount = (byte)objectData["_discount"];
			this.needtodel = (bool)objectData["_needtodel"];
		}

		/// <summary>
		/// Read-only and hidden, so the record's numeric key can't be edited through the grid.
		/// </summary>
		[Browsable(false)]
		public int RcptID
		{
			get
			{
				return this.rcptID;
			}
		}

		[Category("Основные"), Description("Идентификатор клиента в основной базе данных.\nКод поля: ID"), DisplayName("ID")]
		public string ID
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		[Browsable(false)]
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		[Category("Основные"), Description("Центр ответственности.\nКод поля: Center"), DisplayName("Центр ответственности")]
		public string Center
		{
			get
			{
				return this.center;
			}
			set
			{
				this.center = value;
			}
		}

		[Category("Основные"), Description("Город.\nКод поля: City"), DisplayName("Город")]
		public string City
		{
			get
			{
				return this.city;
			}
			set
			{
				this.city = value;
			}
		}

		[Category("Покупки"), Description("Продукция.\nКод поля: Item"), DisplayName("Продукция")]
		public string Item
		{
			get
			{
				return this.item;
			}
			set
			{
				this.item = value;
			}
		}

		[Category("Покупки"), Description("Общий перечень приобретенной продукции.\nКод поля: Items"), DisplayName("Список продукции")]
		public string Items
		{
			get
			{
				return this.items;
			}
			set
			{
				this.items = value;
			}
		}

		[Category("Сервис"), Description("Признак удаления номера из базы."), DisplayName("Устаревший номер")]
		public bool NeedToDel
		{
			get
			{
				return this.needtodel;
			}
			set
			{
				this.needtodel = value;
			}
		}

		/// <summary>
		/// The grid shows DisplayName, so the lower-case property name matters only to code and
		/// bindings.
		/// </summary>
		[Category("Покупки"), Description("Дата последней покупки.\nКод поля: LastBuy"), DisplayName("Дата покупки")]
		public DateTime lastBuy
		{
			get
			{
				return this.last_buy;
			}
			set
			{
				this.last_buy = value;
			}
		}

		[Category("Покупки"), Description("Сумма последней покупки.\nКод поля: Cost"), DisplayName("Сумма покупки")]
		public decimal Cost
		{
			get
			{
				return this.cost;
			}
			set
			{
				this.cost = value;
			}
		}

		[Category("Покупки"), Description("Общая сумма покупок клиента.\nКод поля: Summa"), DisplayName("Общая сумма")]
		public decimal Summa
		{
			get
			{
				return this.summa;
			}
			set
			{
				this.summa = value;
			}
		}

		/// <summary>
		/// Hidden from the grid but still settable from code.
		/// </summary>
		[Browsable(false)]
		public byte Discount
		{
			get
			{
				return this.discount;
			}
			set
			{
				this.discount = value;
			}
		}
	}
}
