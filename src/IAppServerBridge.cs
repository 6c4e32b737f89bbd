/*
 * Declares the COM-visible contract that COM clients bind to through its fixed GUID. KNmIcbdi
 * implements it by forwarding each method to the service operation of the same name, and it casts
 * most untyped object arguments to object arrays first.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmIcbdiBD
{
    [ComVisible(true)]
    [Guid("8188C88A-4756-4C8A-9ED7-5E31FF82B4E0")]
    public interface IAppServerBridge
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    
}
