/*
 * Declares the COM interfaces that connect this add-in to its host, plus the EXCEPINFO layout used
 * for error logging. The host calls IInitDone and ILanguageExtender on the add-in. The connection
 * object the host passes to Init may also implement IAsyncEvent, IErrorLog and IStatusLine; V8Data
 * probes for them once, when V8Object is assigned, and keeps the results in static fields. Every
 * method returns void and hands results back through ref parameters, so the marshalling attributes
 * must match the native signatures. Because the interfaces are IUnknown-based, reordering members
 * would shift the vtable slots the host calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Drarolor
{
    // Интерфейсы технологии внешних компонент 1С:Предприятия

    // Инициализация и завершение работы компоненты
    [Guid("AB634001-F13D-11d0-A459-004095E1DAEA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitDone
    {
        /// <summary>
        /// pConnection arrives marshalled as IDispatch; V8Data.V8Object accepts such an object and
        /// probes it for the callback interfaces declared below.
        /// </summary>
        void Init([MarshalAs(UnmanagedType.IDispatch)] object pConnection);
        void Done();
        void GetInfo(ref object[] pInfo);
    }

    // Расширение встроенного языка: свойства и методы компоненты
    [Guid("AB634003-F13D-11d0-A459-004095E1DAEA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILanguageExtender
    {
        void RegisterExtensionAs([MarshalAs(UnmanagedType.BStr)] ref string bstrExtensionName);
        void GetNProps(ref int plProps);
        /// <summary>
        /// FindProp and FindMethod turn a name into the index that the other property and method
        /// members take; the index comes back through the ref parameter.
        /// </summary>
        void FindProp([MarshalAs(UnmanagedType.BStr)] string bstrPropName, ref int plPropNum);
        void GetPropName(int lPropNum, int lPropAlias, [MarshalAs(UnmanagedType.BStr)] ref string pbstrPropName);
        void GetPropVal(int lPropNum, ref object pvarPropVal);
        void SetPropVal(int lPropNum, ref object varPropVal);
        void IsPropReadable(int lPropNum, ref bool pboolPropRead);
        void IsPropWritable(int lPropNum, ref bool pboolPropWrite);
        void GetNMethods(ref int plMethods);
        void FindMethod([MarshalAs(UnmanagedType.BStr)] string bstrMethodName, ref int plMethodNum);
        void GetMethodName(int lMethodNum, int lMethodAlias, [MarshalAs(UnmanagedType.BStr)] ref string pbstrMethodName);
        void GetNParams(int lMethodNum, ref int plParams);
        void GetParamDefValue(int lMethodNum, int lParamNum, ref object pvarParamDefValue);
        void HasRetVal(int lMethodNum, ref bool pboolRetValue);
        /// <summary>
        /// Arguments arrive as a SAFEARRAY of VARIANTs marshalled to a managed Array; because it is
        /// passed by ref, element changes can flow back to the caller.
        /// </summary>
        void CallAsProc(int lMethodNum, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array paParams);
        void CallAsFunc(int lMethodNum, ref object pvarRetValue, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array paParams);
    }

    // Внешние события (объект соединения 1С)
    [Guid("AB634004-F13D-11d0-A459-004095E1DAEA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncEvent
    {
        void SetEventBufferDepth(int lDepth);
        void GetEventBufferDepth(ref int plDepth);
        void ExternalEvent([MarshalAs(UnmanagedType.BStr)] string bstrSource, [MarshalAs(UnmanagedType.BStr)] string bstrMessage, [MarshalAs(UnmanagedType.BStr)] string bstrData);
        void CleanBuffer();
    }

    // Строка состояния 1С
    [Guid("AB634005-F13D-11d0-A459-004095E1DAEA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStatusLine
    {
        void SetStatusLine([MarshalAs(UnmanagedType.BStr)] string bstrStatusLine);
        void ResetStatusLine();
    }

    // Журнал ошибок (OLE IErrorLog)
    [Guid("3127CA40-446E-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IErrorLog
    {
        void AddError([MarshalAs(UnmanagedType.BStr)] string pszPropName, ref ExcepInfo pExcepInfo);
    }

    // Описание ошибки (EXCEPINFO)
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ExcepInfo
    {
        /// <summary>
        /// Field order and types follow the native EXCEPINFO layout because the struct is handed to
        /// native code; the two IntPtr fields make its size differ between 32- and 64-bit
        /// processes.
        /// </summary>
        public short wCode;
        public short wReserved;
        [MarshalAs(UnmanagedType.BStr)] public string bstrSource;
        [MarshalAs(UnmanagedType.BStr)] public string bstrDescription;
        [MarshalAs(UnmanagedType.BStr)] public string bstrHelpFile;
        public int dwHelpContext;
        public IntPtr pvReserved;
        public IntPtr pfnDeferredFillIn;
        public int scode;
    }

    // Объекты 1С, полученные при инициализации
    public class V8Data
    {
        /// <summary>
        /// Backing field for V8Object; the three interface fields below are derived from it and are
        /// refreshed only when V8Object is set.
        /// </summary>
        private static object v8;
        public static IAsyncEvent AsyncEvent;
        public static IErrorLog ErrorLog;
        public static IStatusLine StatusLine;

        public static object V8Object
        {
            get { return v8; }
            set
            {
                v8 = value;
                // Each as-cast performs a COM QueryInterface on the wrapper, so any interface the
                // connection object lacks leaves its field null and callers must check before use;
                // assigning null clears all three.
                AsyncEvent = value as IAsyncEvent;
                ErrorLog = value as IErrorLog;
                StatusLine = value as IStatusLine;
            }
        }
    }
}
