/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmKrkil implements:
 * pointing at an application server by host and port, a program login, and date, path, company,
 * generic and SQL calls whose data parameters travel as untyped objects.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[Guid("F920571F-F8B8-4DC7-A9EC-4B4F7C9C3BC1")]
public interface IAppServerCom 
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
