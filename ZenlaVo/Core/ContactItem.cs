/// <summary>
/// Содержит интерфейс управления кантаком
/// Created: 2003/09/18
/// </summary>
namespace ZenlaVo.Core
{
	using System;

	/// <summary>
	///  Интерфейс управления кантаком
	/// </summary>
	public class ContactItem
	{
		#region Members

		/// <summary>
		/// Контакт добавлен клиентом автоматически
		/// </summary>
		public bool AutoAdded;
		
		/// <summary>
		/// ClientID клиента
		/// </summary>
		public string ClientID;
		
		/// <summary>
		/// Клиент поддерживает unicode
		/// </summary>
		public bool ClientSupportUnicode;
		
		/// <summary>
		/// Версия клиента
		/// </summary>
		public string ClientVersion;
		
		/// <summary>
		/// Имя группы
		/// </summary>
		public string group;

		/// <summary>
		/// Номер группы
		/// </summary>
		public ulong grouptag;

		/// <summary>
		/// Префикс статус-иконки
		/// </summary>
		public string icoPrefix;

		/// <summary>
		///id под которым контакт сохранен в бд
		/// </summary>
		public ulong ID;

		/// <summary>
		///ссылка на интерфейс вывода, обычно ContactSIFace
		/// </summary>
		public ContactIFace iface;

		/// <summary>
		/// Контакт в списке видимости
		/// </summary>
		public bool invList;

		/// <summary>
		/// Ник контакта
		/// </summary>
		public string nickname;
		
		/// <summary>
		/// Фигация не статус
		/// </summary>
		public mChatProtocolStatus notifystatus;

		/// <summary>
		/// Номер телефона для SMS
		/// </summary>
		public string PhoneNumber;
		
		/// <summary>
		/// Номер подключенного пакета
		/// </summary>
		public string pID;

		/// <summary>
		/// номер запроса к серверу (идентификатор топика)
		/// </summary>
		public int RequestID;

		/// <summary>
		///действительный не статус
		/// </summary>
		public mChatProtocolStatus status;

		/// <summary>
		/// UIN контакта
		/// </summary>
		public string uin;
		
		/// <summary>
		/// Альтернативный статус
		/// </summary>
		public string xStatus;

		#endregion

		/// <summary>
		/// Инициализация для контакта
		/// </summary>
		public ContactItem()
		{
			uin			= "";
			nickname	= "";
			status		= mChatProtocolStatus.Offline;
			notifystatus= mChatProtocolStatus.Offline;
			group		= "";
			grouptag	= 0;
			ID			= 0;
			iface		= null;
			invList     = false;
			pID			= "ICQ";
			icoPrefix   = string.Empty;
			AutoAdded   = false;
			RequestID   = 0;
			ClientID    = string.Empty;
			ClientVersion = string.Empty;
			xStatus     = string.Empty;
			ClientSupportUnicode = false;
			PhoneNumber = string.Empty;
		}
		public override string ToString()
		{
			return this.uin + ';' + this.nickname + ';' + this.status.ToString() + ';' + this.notifystatus.ToString() + ';' + this.icoPrefix.ToString() + ';' + this.ClientID + ';' + this.ClientVersion + ';' + this.xStatus + ';' + this.PhoneNumber;
		}
	}
}
