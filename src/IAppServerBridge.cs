using System;
using System.Runtime.InteropServices;

namespace ClientBridge
{
    /// <summary>
    /// Interface exposed to COM clients. Its Guid and the order of its members are part of the
    /// binary contract that registered early-bound clients depend on. Reordering, inserting or
    /// removing members breaks those clients unless they are rebuilt and the component is
    /// registered again. Set_Appserver must be called before any other member, and ProgramLogin
    /// must succeed before the bridge can reconnect on its own.
    /// </summary>
    [ComVisible(true)]
    [Guid("3A07E1F9-F3B4-4979-A408-5ECEB722CE24")]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Cargar Configuración de ServidorWCF
        /// </summary>
        /// <param name="valueA">IP[:Puerto]</param>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Login Usuario al Programa
        /// </summary>
        /// <param name="p_data_in">Arrays de parámetros de entrada</param>
        /// <param name="p_data_out">Arrays de parámetros de salida</param>
        /// <param name="p_txtError">Mensaje de Error</param>
        /// <returns>Código de Error</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Generico
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns>Código de Error</returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Buscar Fecha del Servidor
        /// </summary>
        /// <returns>Fecha del Servidor</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualizar Salidas Permitidas para el Usuario
        /// </summary>
        /// <param name="pStCodProg">Código del Programa</param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Buscar Path de Ejecutable
        /// </summary>
        /// <param name="pArrPrograma">Array [0]Código del Programa [1]Descripción del Programa [2]Path [3]Código Panel Padre [4]Orden</param>
        /// <param name="pStParams">Parámetros de Entrada al Ejecutable</param>
        /// <param name="pStTipUsua">Tipo de Usuario</param>
        /// <param name="pStCodUsua">Código del Usuario</param>
        /// <param name="pDataOUT">Array [0]Código del Programa [1]Descripción del Programa [2]Path [3]Código Panel Padre [4]Orden</param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Generar RMT
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Asignar Empresa
        /// </summary>
        /// <param name="pDataIN"></param>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Ejecutar SQL
        /// </summary>
        /// <param name="pDataIN">Array [0]Nombre del Provider [1]Tipo de Consulta [2]Instrucion Sql [3]Parámetros con Tipos [..] Parámetros Valores</param>
        /// <param name="pDataOUT">Array [0]Dataset o Valor</param>
        /// <param name="pStError">Mensaje de Error</param>
        /// <returns>Código de Error</returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
