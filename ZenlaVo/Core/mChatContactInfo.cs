/*
 * Holds a contact's details. ci starts null and other starts empty, while the remaining strings
 * stay null until they are set.
 */
namespace ZenlaVo.Core
{
	/// <summary>
	/// Информация о контакте
	/// </summary>
	public class mChatContactInfo
	{
		public string cellular;
		public ContactItem ci;
		public string city;
		public string email;
		public string fax;
		public string first;
		public string last;
		public string nickname;
		public string other;
		public string phone;
		public string state;
		public string street;
		public string zip;

		public mChatContactInfo()
		{
			this.ci = null;
			this.other = "";
		}
	}
}
