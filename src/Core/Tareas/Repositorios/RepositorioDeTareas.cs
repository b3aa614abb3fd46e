/*
 * Unbounded in-process queue of background work items. Any caller can write to it, and items are
 * read in FIFO order.
 */
using System.Threading.Channels;

namespace Dalrazo.Tareas.Repositorios
{
    /// <summary>
    ///     Cola de tareas en segundo plano.
    /// </summary>
    public class RepositorioDeTareas
    {
        private readonly Channel<Func<CancellationToken, Task>> cola = Channel.CreateUnbounded<Func<CancellationToken, Task>>();
        /// <summary>
        /// On an unbounded channel, TryWrite succeeds unless the writer has been completed.
        /// </summary>
        public void Agrega(Func<CancellationToken, Task> p_tarea) => cola.Writer.TryWrite(p_tarea);
        public ValueTask<Func<CancellationToken, Task>> DameSiguiente(CancellationToken p_cancelacion) => cola.Reader.ReadAsync(p_cancelacion);
    }
}
