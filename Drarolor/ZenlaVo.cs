/*
 * Exposes an ICQ client and a Jabber (XMPP) client to a 1C host as a COM add-in. The host first
 * calls Init, which stores its connection object and creates both connectors. It then finds
 * properties and methods by name through FindProp and FindMethod, learns parameter counts from
 * GetNParams, and runs work through CallAsFunc, which unpacks the argument array and forwards it
 * to the ICQ or Jabber connector. Incoming traffic and results go back the other way through the
 * static SendTo1C and SendTo1CFromJabber, which raise host external events with Russian names.
 * Done closes both connectors and drops the host reference, so Init must come before any other
 * call.
 */
using System;
using System.Runtime.InteropServices;
using Drarolor.ICQ1C;
using Drarolor.Jabber;
using Drarolor.JabberICQ;

namespace Drarolor
{
    // Сборка компоненты
    [Guid("72FACFC1-205B-4ac4-8DA5-CE0381362F45"), ComVisible(true),
    ProgId("AddIn.ZenlaVo")]
    public class ZenlaVo : IInitDone, ILanguageExtender
    {
        #region Private definitions

        /// <summary>
        /// Used as the name the host registers the add-in under, as the event source for every
        /// ICQ-side event raised by SendTo1C, and as the source of errors reported by
        /// Raise1CException.
        /// </summary>
        const string c_AddinName = "ZenlaVo";// имя компоненты

        // Идентификаторы методов
        private enum Methods
        {
            /// <summary>
            /// Each value is the index that FindMethod gives the host and that the host passes back
            /// to GetNParams, GetParamDefValue and CallAsFunc. LastMethod is not a method but the
            /// count, 20, returned by GetNMethods, so a new method must go before it and needs
            /// cases in FindMethod, GetNParams and CallAsFunc.
            /// </summary>
            methConnect = 0,
            methDisconnect = 1,
            methSendMessage = 2,
            methRaiseException = 3,
            methJConnect = 4,
            methJDisconnect = 5,
            methJStatus = 6,
            methJSendMessage = 7,
            methJGetVCard = 8,
            methJAddUser = 9,
            methJDeleteUser = 10,
            methJApproveUser = 11,
            methJRefuseUser = 12,
            methJAcceptFile = 13,
            methJRefuseFile = 14,
            methJSendFile = 15,
            methUseProxy = 16,
            methChangeStatus=17,
            methGetUserInfo=18,
            methLoadContactList=19,
            LastMethod = 20
        };

        // Идентификаторы свойств
        private enum Props
        {
            /// <summary>
            /// Property indexes shared by FindProp, GetPropVal and SetPropVal. LastProp is the
            /// count of six reported by GetNProps, so indexes 0 to 5 are the valid ones.
            /// </summary>
            propServer = 0,
            propLogin = 1,
            propPassword = 2,
            propTargetUIN = 3,
            propMessage = 4,
            propJDebug = 5,
            LastProp = 6
        };

        /// <summary>
        /// Kinds of ICQ-side notification. SendTo1C turns each into its own host event name, so a
        /// new value needs a matching case there or it falls to the default Статус event.
        /// </summary>
        public enum TypeMessage
        {
            User = 0,
            Status = 1,
            Contact = 2,
            ContactStatus=3,
            ConnectStatus=4,
            ClientStatus=5,
            UserInfo=6,
            Error=7
        }

        /// <summary>
        /// Kinds of Jabber-side notification, mapped to host event names by SendTo1CFromJabber.
        /// Debug and SocketDebug get events of their own, separate from Status.
        /// </summary>
        public enum JTypeMessage
        {
            User = 0,
            Status = 1,
            Server = 2,
            ContactList = 3,
            VCard=4,
            Subscribe=5,
            FileTransferIn=6,
            FileTransferOut=7,
            Debug=8,
            SocketDebug=9
        }

        /// <summary>
        /// Backing values for the host-visible properties. Connect and SendMessage overwrite
        /// Server, UIN, Password, Message and TargetUIN with their arguments, so after such a call
        /// the properties read back the last arguments used, not what the host last set.
        /// </summary>
        private string Server = null;
        private string UIN = null;
        private string Password = null;
        private string TargetUIN = null;
        private string Message = null;
        /// <summary>
        /// This class hands the flag to the Jabber connector only inside JConnect, so changing it
        /// afterwards is not passed on to an already open connection from here.
        /// </summary>
        public bool JDebug = false;

        /// <summary>
        /// Both connectors are null until Init and are set back to null by Done. Every ICQ or
        /// Jabber call in CallAsFunc dereferences them, so a call outside that window throws and is
        /// reported to the host as an error.
        /// </summary>
        ICQConnector icqconnector = null;
        JabberConnector jabber = null;
        /// <summary>
        /// Holds the proxy last built by UseProxy; that same instance is handed to both connectors.
        /// </summary>
        ProxyConnection proxy = null;

        #endregion // Private definitions

        #region Interface ILanguageExtender

        /// <summary>
        /// All setup happens in Init, which the host calls after construction.
        /// </summary>
        public ZenlaVo()
        {
        }

        // Метод вызывается при инициализации объекта.
        public void Init(
            [MarshalAs(UnmanagedType.IDispatch)] object pConnection)
        {
            // Stores the host's connection object in the static V8Data holder, where static
            // members such as SendTo1C look up host services without needing an instance. The
            // buffer depth of 255 sets how many external events can queue up before the host
            // handles them.
            V8Data.V8Object = pConnection;
            V8Data.AsyncEvent.SetEventBufferDepth(255);
            icqconnector = new ICQConnector();
            jabber=new JabberConnector();
        }

        // Метод вызывается при прекращении работы объекта. 
        public void Done()
        {
            // Closes the Jabber connection first, then drops the host reference, saves the ICQ
            // contact list and stops the ICQ profile before both connectors are released. Nothing
            // here checks for null, so Done relies on Init having run.
            jabber.XmppCon.Close();
            V8Data.V8Object = null;
            icqconnector.SaveContactList();
            icqconnector.ic.profile.Stop();
            icqconnector = null;
            jabber = null;
            // GC
            System.GC.Collect();
            // Forces a collection and waits for finalizers, so the objects released above are
            // finalized before Done returns to the host.
            System.GC.WaitForPendingFinalizers();
        }

        // Метод информации о компоненте.
        public void GetInfo(ref object[] pInfo)
        {
            // Fills slot 0 of the array the host supplies; SetValue throws if the array has no
            // element at index 0.
            pInfo.SetValue("1000", 0);
        }

        // Задает имя внешней компоненты.
        public void RegisterExtensionAs(ref string bstrExtensionName)
        {
            // The host learns the add-in's registration name through this ref argument.
            bstrExtensionName = c_AddinName;
        }

        // Возвращает количество свойств, поддерживаемых объектом.
        public void GetNProps(ref int plProps)
        {
            plProps = (int)Props.LastProp;
        }

        // Задает связь имени свойства с его порядковым номером.
        public void FindProp(string bstrPropName, ref int plPropNum)
        {
            // Each property answers to an English and a Russian name. The string switch is exact
            // and case-sensitive, so for example "server" yields -1, which the host reads as not
            // found.
            switch (bstrPropName)
            {
                case "Server":
                case "Сервер":
                    plPropNum = (int)Props.propServer;
                    break;
                case "UIN":
                case "НомерICQ":
                    plPropNum = (int)Props.propLogin;
                    break;
                case "Password":
                case "Пароль":
                    plPropNum = (int)Props.propPassword;
                    break;
                case "TargetUIN":
                case "НомерICQАдресата":
                    plPropNum = (int)Props.propTargetUIN;
                    break;
                case "Message":
                case "Сообщение":
                    plPropNum = (int)Props.propMessage;
                    break;
                case "JDebug":
                case "жДебаг":
                    plPropNum = (int)Props.propJDebug;
                    break;
                default:
                    plPropNum = -1;
                    break;
            }
        }

        // Возвращает имя (синоним) свойства по его порядковому номеру.
        public void GetPropName(int lPropNum, int lPropAlias, ref string pbstrPropName)
        {
            // Returns an empty name for every index and alias.
            pbstrPropName = "";
        }

        /// <summary>
        /// Reports an error to the host instead of throwing: it fills an ExcepInfo with the message
        /// and the add-in name as source and hands it to the host's error log. GetPropVal and
        /// CallAsFunc route every caught exception here, so the host sees the message text but not
        /// the exception type.
        /// </summary>
        public void Raise1CException(string s)
        {
            ExcepInfo exception = new ExcepInfo();
            exception.wCode = 1004;
            exception.scode = 1;
            exception.bstrDescription = s;
            exception.bstrSource = c_AddinName;
            V8Data.ErrorLog.AddError(c_AddinName, ref exception);
        }

        // Используется для чтения значений свойств.
        public void GetPropVal(int lPropNum, ref object pvarPropVal)
        {
            try
            {
                // Starting from null means an index outside 0 to 5 returns null instead of leaving
                // the caller's value in place.
                pvarPropVal = null;

                switch (lPropNum)
                {
                    case (int)Props.propServer:
                        pvarPropVal = Server;
                        break;

                    case (int)Props.propLogin:
                        pvarPropVal = UIN;
                        break;

                    case (int)Props.propPassword:
                        pvarPropVal = Password;
                        break;

                    case (int)Props.propTargetUIN:
                        pvarPropVal = TargetUIN;
                        break;

                    case (int)Props.propMessage:
                        pvarPropVal = Message;
                        break;

                    case (int)Props.propJDebug:
                        // Returned as a boxed bool, unlike the other properties, which are strings
                        // and stay null until set.
                        pvarPropVal = JDebug;
                        break;
                }
            }
            catch (Exception exp)
            {
                Raise1CException(exp.Message);
            }
        }

        // Используется для установки значений свойств.
        public void SetPropVal(int lPropNum, ref object varPropVal)
        {
            // Each case casts straight to the field's type, so a host value of another type makes
            // the cast throw. This method has no handler, so that exception goes back to the
            // caller instead of through Raise1CException. An unknown index is ignored.
            switch (lPropNum)
            {
                case (int)Props.propServer:
                    Server = (string)varPropVal;
                    break;

                case (int)Props.propLogin:
                    UIN = (string)varPropVal;
                    break;

                case (int)Props.propPassword:
                    Password = (string)varPropVal;
                    break;

                case (int)Props.propTargetUIN:
                    TargetUIN = (string)varPropVal;
                    break;

                case (int)Props.propMessage:
                    Message = (string)varPropVal;
                    break;

                case (int)Props.propJDebug:
                    JDebug = (bool)varPropVal;
                    break;
            }
        }

        // Используется для проверки свойств на чтение и на запись.
        public void IsPropReadable(int lPropNum, ref bool pboolPropRead)
        {
            // Every index, known or not, is reported readable, and IsPropWritable below reports
            // the same for writing.
            pboolPropRead = true;		// Признак чтения
        }

        public void IsPropWritable(int lPropNum, ref bool pboolPropWrite)
        {
            pboolPropWrite = true;	// Признак установки
        }

        // Возвращает число доступных методов.
        public void GetNMethods(ref int plMethods)
        {
            plMethods = (int)Methods.LastMethod;
        }

        // Связывает имя метода с его порядковым номером
        public void FindMethod(string bstrMethodName, ref int plMethodNum)
        {
            // Preset to -1, so any name not matched below, including a differently cased one,
            // reaches the host as not found.
            plMethodNum = -1;

            switch (bstrMethodName)
            {
                case "Connect":
                case "Соединиться":
                    plMethodNum = (int)Methods.methConnect;
                    break;

                case "Disconnect":
                case "Отсоединиться":
                    plMethodNum = (int)Methods.methDisconnect;
                    break;

                case "SendMessage":
                case "ОтослатьСообщение":
                    plMethodNum = (int)Methods.methSendMessage;
                    break;

                case "RaiseException":
                case "ВызватьИсключение":
                    plMethodNum = (int)Methods.methRaiseException;
                    break;

                case "JConnect":
                case "жСоединиться":
                    plMethodNum = (int)Methods.methJConnect;
                    break;

                case "JDisconnect":
                case "жОтсоединиться":
                    plMethodNum = (int)Methods.methJDisconnect;
                    break;

                case "JStatus":
                case "жСтатус":
                    plMethodNum = (int)Methods.methJStatus;
                    break;

                case "JSendMessage":
                case "жОтослатьСообщение":
                    plMethodNum = (int)Methods.methJSendMessage;
                    break;

                case "JGetVCard":
                case "жПолучитьДанныеПользователя":
                    plMethodNum = (int)Methods.methJGetVCard;
                    break;

                case "JAddUser":
                case "жДобавитьПользователя":
                    plMethodNum = (int)Methods.methJAddUser;
                    break;

                case "JDeleteUser":
                case "жУдалитьПользователя":
                    plMethodNum = (int)Methods.methJDeleteUser;
                    break;

                case "JApproveUser":
                case "жПодтвердитьАвторизацию":
                    plMethodNum = (int)Methods.methJApproveUser;
                    break;

                case "JRefuseUser":
                case "жОтказатьВАвторизации":
                    plMethodNum = (int)Methods.methJRefuseUser;
                    break;

                case "JAcceptFile":
                case "жПринятьФайл":
                    plMethodNum = (int)Methods.methJAcceptFile;
                    break;

                case "JRefuseFile":
                case "жОтклонитьФайл":
                    plMethodNum = (int)Methods.methJRefuseFile;
                    break;

                case "JSendFile":
                case "жОтослатьФайл":
                    plMethodNum = (int)Methods.methJSendFile;
                    break;

                case "UseProxy":
                case "ИспользоватьProxy":
                    plMethodNum = (int)Methods.methUseProxy;
                    break;

                case "ChangeStatus":
                case "ИзменитьСтатус":
                    plMethodNum = (int)Methods.methChangeStatus;
                    break;

                case "GetUserInfo":
                case "ПолучитьИнформациюОПользователе":
                    plMethodNum = (int)Methods.methGetUserInfo;
                    break;

                case "LoadContactList":
                case "ЗагрузитьКонтактЛист":
                    plMethodNum = (int)Methods.methLoadContactList;
                    break;
            }
        }

        // Возвращает имя метода по его порядковому номеру.
        public void GetMethodName(int lMethodNum, int lMethodAlias, ref string pbstrMethodName)
        {
            // Like GetPropName, answers every request with an empty name.
            pbstrMethodName = "";
        }

        // Возвращает количество параметров метода 
        public void GetNParams(int lMethodNum, ref int plParams)
        {
            // Each count must match how many GetValue indexes the matching CallAsFunc case reads,
            // for example 7 for JConnect, which reads indexes 0 to 6. A method number not listed
            // leaves plParams as the host passed it.
            switch (lMethodNum)
            {
                case (int)Methods.methConnect:
                    plParams = 3; // Server, UIN, Password
                    break;

                case (int)Methods.methDisconnect:
                    plParams = 0;
                    break;

                case (int)Methods.methSendMessage:
                    plParams = 2; // Message, TargetUIN
                    break;

                case (int)Methods.methRaiseException:
                    plParams = 1;
                    break;

                case (int)Methods.methJConnect:
                    plParams = 7;
                    break;

                case (int)Methods.methJDisconnect:
                    plParams = 0;
                    break;

                case (int)Methods.methJStatus:
                    plParams = 1;
                    break;

                case (int)Methods.methJSendMessage:
                    plParams = 2;
                    break;

                case (int)Methods.methJGetVCard:
                    plParams = 1;
                    break;

                case (int)Methods.methJDeleteUser:
                    plParams = 1;
                    break;

                case (int)Methods.methJAddUser:
                    plParams = 2;
                    break;

                case (int)Methods.methJApproveUser:
                    plParams = 1;
                    break;

                case (int)Methods.methJRefuseUser:
                    plParams = 1;
                    break;

                case (int)Methods.methJAcceptFile:
                    plParams = 2;
                    break;

                case (int)Methods.methJRefuseFile:
                    plParams = 2;
                    break;

                case (int)Methods.methJSendFile:
                    plParams = 3;
                    break;

                case (int)Methods.methUseProxy:
                    plParams = 5;
                    break;

                case (int)Methods.methChangeStatus:
                    plParams = 1;
                    break;

                case (int)Methods.methGetUserInfo:
                    plParams = 1;
                    break;

                case (int)Methods.methLoadContactList:
                    plParams = 1;
                    break;
            }
        }

        // Возвращает значения параметров по умолчанию.
        public void GetParamDefValue(int lMethodNum, int lParamNum, ref object pvarParamDefValue)
        {
            // Only the first argument of SendMessage, the message text, defaults to an empty
            // string, so the host may omit it. Every other parameter gets null.
            if (lMethodNum == (int)Methods.methSendMessage             
                && lParamNum == 0) // Parameter Message
            {
                pvarParamDefValue = "";
            }
            else
            {
                pvarParamDefValue = null;
            }
        }

        /// <summary>
        /// Returns value of "TRUE" if method has return value
        /// </summary>
        /// <param name="lMethodNum"></param>
        /// <param name="pboolRetValue"></param>
        public void HasRetVal(int lMethodNum, ref bool pboolRetValue)
        {
            // Every method is reported as having a return value, so the host calls them all
            // through CallAsFunc.
            pboolRetValue = true;
        }

        // Вызывает метод как процедура с двумя параметрами.
        public void CallAsProc(int lMethodNum, ref Array paParams)
        {
            
        }

        // Вызывает метод как функцию с тремя параметрами.
        public void CallAsFunc(int lMethodNum, ref object pvarRetValue, ref Array paParams)
        {
            try
            {
                // No case assigns a result, so every method returns 0 to the host, including one
                // that failed.
                pvarRetValue = 0;

                switch (lMethodNum)
                {
                    case (int)Methods.methConnect:
                        {
                            // Connect overwrites the Server, UIN and Password properties with its
                            // three arguments, taken in that order, before connecting.
                            Server = (string)paParams.GetValue(0);
                            UIN = (string)paParams.GetValue(1);
                            Password = (string)paParams.GetValue(2);
                            icqconnector.ConnectICQ(Server, UIN, Password);
                            break;
                        }

                    case (int)Methods.methDisconnect:
                        {
                            icqconnector.DisconnectICQ();
                            break;
                        }

                    case (int)Methods.methSendMessage:
                        {
                            // Argument 0 is the message text and argument 1 the target UIN. Both
                            // overwrite the matching properties before sending.
                            Message = (string)paParams.GetValue(0);
                            TargetUIN = (string)paParams.GetValue(1);
                            icqconnector.SendMessage(Message, TargetUIN);
                            break;
                        }

                    case (int)Methods.methRaiseException:
                        {
                            // Throws on purpose. The catch at the end turns this into a host error
                            // carrying the given text through Raise1CException.
                            string Exception = (string)paParams.GetValue(0);
                            throw new Exception(Exception);
                        }

                    case (int)Methods.methJConnect:
                        {
                            string jServer = (string)paParams.GetValue(0);
                            string jPassword = (string)paParams.GetValue(1);
                            // The (int) and (bool) casts unbox, so they succeed only when the host
                            // passed exactly an Int32 or a Boolean. Any other boxed type throws
                            // and is reported through the catch.
                            int jPriority = (int)paParams.GetValue(2);
                            int jPort = (int)paParams.GetValue(3);
                            bool jUseSSL = (bool)paParams.GetValue(4);
                            bool jRegisterAccount=(bool)paParams.GetValue(5);
                            string jConnectServer = (string)paParams.GetValue(6);
                            // The first argument is a full JID of the form name@host. Jid splits
                            // it, so the part after @ becomes the XMPP server and the part before
                            // it the user name. The resource is always Jabber1C.
                            agsXMPP.Jid jid = new agsXMPP.Jid(jServer);
                            jabber.XmppCon.Server = jid.Server;
                            jabber.XmppCon.Username = jid.User;
                            jabber.XmppCon.Password = jPassword;
                            jabber.XmppCon.Resource = "Jabber1C";
                            jabber.XmppCon.Priority = jPriority;
                            jabber.XmppCon.Port = jPort;
                            jabber.XmppCon.UseSSL = jUseSSL;
                            jabber.XmppCon.AutoResolveConnectServer = true;
                            // A blank or whitespace-only connect server becomes null, which
                            // together with AutoResolveConnectServer lets the library find the
                            // host itself. Any other value names the host to connect to.
                            if (jConnectServer.Trim()=="")
                                jabber.XmppCon.ConnectServer = null;
                            else
                                jabber.XmppCon.ConnectServer = jConnectServer;
                            jabber.XmppCon.SocketConnectionType = agsXMPP.net.SocketConnectionType.Direct;
                            jabber.XmppCon.UseStartTLS = true;
                            // Either branch leaves RegisterAccount equal to the sixth argument.
                            if (jRegisterAccount) jabber.XmppCon.RegisterAccount=true;
                            else jabber.XmppCon.RegisterAccount=false;
                           
                            // The debug flag is passed on before Open, so the new connection uses
                            // the current JDebug value.
                            jabber.isDebug = this.JDebug;
                            jabber.XmppCon.Open();

                            break;
                        }

                    case (int)Methods.methJDisconnect:
                        {
                            // Closes only the Jabber side; the ICQ connection is left as it is.
                            jabber.XmppCon.Close();
                            break;
                        }

                    case (int)Methods.methJStatus:
                        {
                            // The status text is passed unchanged to the Jabber connector.
                            string jStatus = (string)paParams.GetValue(0);
                            jabber.StatusChanged(jStatus);
                            break;
                        }

                    case (int)Methods.methJSendMessage:
                        {
                            string jJID = (string)paParams.GetValue(0);
                            string jMessage = (string)paParams.GetValue(1);
                            jabber.SendMessage(jJID, jMessage);
                            break;
                        }

                    case (int)Methods.methJGetVCard:
                        {
                            string jJID = (string)paParams.GetValue(0);

                            jabber.GetUserInfo(jJID);
                            break;
                        }

                    case (int)Methods.methJAddUser:
                        {
                            string jJID = (string)paParams.GetValue(0);
                            string jNickname = (string)paParams.GetValue(1);
                            jabber.AddUser(jJID, jNickname);
                            break;
                        }

                    case (int)Methods.methJDeleteUser:
                        {
                           string jJID = (string)paParams.GetValue(0);
                            jabber.DeleteUser(jJID);
                            break;
                        }

                    case (int)Methods.methJApproveUser:
                        {
                            string jJID = (string)paParams.GetValue(0);
                            jabber.ApproveUser(jJID);
                            break;
                        }

                    case (int)Methods.methJRefuseUser:
                        {
                            string jJID = (string)paParams.GetValue(0);
                            jabber.RefuseUser(jJID);
                            break;
                        }

                    case (int)Methods.methJAcceptFile:
                        {
                            string jJID = (string)paParams.GetValue(0);
                            string jFileName = (string)paParams.GetValue(1);
                            jabber.AcceptFile(jJID, jFileName);
                            break;
                        }

                    case (int)Methods.methJRefuseFile:
                        {
                            string jJID = (string)paParams.GetValue(0);
                            string jFileName = (string)paParams.GetValue(1);
                            jabber.RefuseFile(jJID, jFileName);
                            break;
                        }

                    case (int)Methods.methJSendFile:
                        {
                            string jJID = (string)paParams.GetValue(0);
                            string jFileName = (string)paParams.GetValue(1);
                            string jDescription = (string)paParams.GetValue(2);
                            jabber.SendFile(jJID, jFileName, jDescription);
                            break;
                        }

                    case (int)Methods.methUseProxy:
                        {
                            // The argument order is type, server, port, user name and password.
                            // The type is passed to ProxyConnection as a number.
                            int pProxyType = (int)paParams.GetValue(0);
                            string pProxyServer = (string)paParams.GetValue(1);
                            int pProxyPort= (int)paParams.GetValue(2);
                            string pProxyUserName=(string)paParams.GetValue(3);
                            string pProxyPassword = (string)paParams.GetValue(4);
                           proxy = new ProxyConnection(pProxyType, pProxyServer, pProxyPort);
                            // Credentials are attached only when a user name is given; an empty
                            // name leaves the password unused. A null user name makes Length
                            // throw, which the catch reports.
                            if (pProxyUserName.Length > 0) proxy.SetAuth(pProxyUserName, pProxyPassword);
                             // The same proxy object goes to both connectors, so one UseProxy call
                             // covers both ICQ and Jabber.
                             icqconnector.SetProxy(proxy);
                             jabber.SetProxy(proxy);
                            break;
                        }

                        // ChangeStatus and GetUserInfo act only on ICQ. Jabber status and user
                        // data go through JStatus and JGetVCard instead.
                        case (int)Methods.methChangeStatus:
                        {
                            string pStatus = (string)paParams.GetValue(0);
                            icqconnector.ChangeClientStatus(pStatus);
                            break;
                        }

                        case (int)Methods.methGetUserInfo:
                        {
                            string pTargetUIN= (string)paParams.GetValue(0);
                            icqconnector.GetUserInfo(pTargetUIN);
                            break;
                        }

                        case (int)Methods.methLoadContactList:
                        {
                            // The single argument is passed unchanged to the ICQ connector's
                            // LoadContactList.
                            string pSpam = (string)paParams.GetValue(0);
                            icqconnector.LoadContactList(pSpam);
                            break;
                        }

                }
            }
            catch (Exception exp)
            {
                // Any exception from an argument cast, a null connector or the connectors
                // themselves ends up here, so CallAsFunc does not throw to the host and the result
                // stays 0.
                Raise1CException(exp.Message);
            }
        }


        //Public methods
        public static void SendTo1C(TypeMessage t, string s)
        {
            // Maps each ICQ notification kind to a Russian event name, raised with the add-in name
            // as source. Every TypeMessage value has its own case, so the default Статус branch is
            // reached only by a value cast from an integer outside the enum.
            switch (t)
            {
                case TypeMessage.Status:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "Статус",s);
                    break;
                case TypeMessage.User:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "Сообщение", s);
                    break;
                case TypeMessage.Contact:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "Контакт", s);
                    break;
                case TypeMessage.ContactStatus:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "КонтактСтатус", s);
                    break;
                case TypeMessage.ConnectStatus:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "СоединениеСтатус", s);
                    break;
                case TypeMessage.ClientStatus:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "КлиентСтатус", s);
                    break;
                case TypeMessage.Error:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "Ошибка", s);
                    break;
                case TypeMessage.UserInfo:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "ИнформацияОПользователе", s);
                    break;
                default:
                    V8Data.AsyncEvent.ExternalEvent(c_AddinName, "Статус", s);
                    break;
            }
        }
        /// <summary>
        /// Jabber counterpart of SendTo1C. Its events carry the fixed source DrarolorJabber instead
        /// of the add-in name, so host handlers can tell the two protocols apart by source. All ten
        /// JTypeMessage values have cases, which leaves the default for out-of-range casts.
        /// </summary>
        public static void SendTo1CFromJabber(JTypeMessage t, string s)
        {
            // a connection closed by Done reports after the host is gone
            if (V8Data.AsyncEvent == null) return;
            switch (t)
            {
                case JTypeMessage.Status:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Статус", s);
                    break;
                case JTypeMessage.User:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Сообщение", s);
                    break;
                case JTypeMessage.Debug:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Дебаг", s);
                    break;
                case JTypeMessage.SocketDebug:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Сокет", s);
                    break;
                case JTypeMessage.Server:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Сервер", s);
                    break;
                case JTypeMessage.ContactList:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Контактлист", s);
                    break;
                case JTypeMessage.VCard:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "ДанныеПользователя", s);
                    break;
                case JTypeMessage.Subscribe:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Авторизация", s);
                    break;
                case JTypeMessage.FileTransferIn:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "ПриемФайла", s);
                    break;
                case JTypeMessage.FileTransferOut:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "ОтправкаФайла", s);
                    break;
                default:
                    V8Data.AsyncEvent.ExternalEvent("DrarolorJabber", "Статус", s);
                    break;
            }
        }
        
        public static void SendToStatusLine(string message)
        {
            // Writes the text to the host's status line. Like the event helpers, it is static, so
            // it can be called without an instance of this class.
            V8Data.StatusLine.SetStatusLine(message);
        }
        #endregion // Interface ILanguageExtender
    }
}
