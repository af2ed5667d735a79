/*
 * Declares the COM-visible contract, under a fixed interface GUID, that the KNmRemba class
 * implements for COM clients. Set_Appserver chooses where calls go and ProgramLogin signs in. The
 * other methods pass variant data, usually object arrays boxed as object, to the service and
 * return results through out parameters alongside an int result code.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRembaBD
{
    [ComVisible(true)]
    [Guid("606386D5-7975-4039-95C3-DDB77AD9B8D8")]
    public interface IKNmRemba
    {

        void Set_Appserver(string servidor, string servicio);

        /********************************************************
         * Utilitarios
         ********************************************************/

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN,out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        /********************************************************
         * Generales
         ********************************************************/

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int ConsultaConcepto(object pDataIn, out object pDataOut, out string pStError);

    }


}
