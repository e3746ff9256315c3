/*
 * Declares the COM contract that KSoSeyde implements: connection setup, login and the server
 * calls, with loosely typed object arguments that the class casts to arrays.
 */
namespace KSoSeydeBD
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("F3F0B158-FFB1-4843-AF72-CFCF7EED9EDC")]
    public interface IKSoSeyde
    {
        /// <summary>
        /// Must come first, because every other member sends its call through the channel this one
        /// creates.
        /// </summary>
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
