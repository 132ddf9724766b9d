using System.ComponentModel;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Keeps the last request made while a load is still running. Iniciar starts the worker, or,
    /// while it is busy, keeps the argument; the completion handler calls Relanzar first, which
    /// starts the kept request and returns true, so that handler discards its own result.
    /// </summary>
    public class CargaPendiente
    {
        private object pendiente = null;

        public void Iniciar(BackgroundWorker trabajo, object argumento)
        {
            if (trabajo.IsBusy)
            {
                pendiente = argumento;
            }
            else
            {
                trabajo.RunWorkerAsync(argumento);
            }
        }

        public bool Relanzar(BackgroundWorker trabajo)
        {
            if (pendiente == null)
            {
                return false;
            }
            object siguiente = pendiente;
            pendiente = null;
            trabajo.RunWorkerAsync(siguiente);
            return true;
        }
    }
}
