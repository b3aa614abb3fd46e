/*
 * Runs queued work items one at a time on a hosted background service. It registers the shared
 * queue as a singleton so producers and the worker use one channel. Each item is awaited before
 * the next is read, so items never overlap.
 */
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Tareas.Repositorios;

namespace Dalrazo.Tareas.Servicios
{
    /// <summary>
    ///     Ejecuta una tras otra las tareas de la cola.
    /// </summary>
    public class ServicioDeTareas(RepositorioDeTareas p_repositorio, ILogger<ServicioDeTareas> p_registro) : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken p_cancelacion)
        {
            while (!p_cancelacion.IsCancellationRequested)
            {
                // On shutdown, ReadAsync throws OperationCanceledException outside the try, which
                // ends ExecuteAsync.
                var tarea = await p_repositorio.DameSiguiente(p_cancelacion);
                try
                {
                    await tarea(p_cancelacion);
                }
                catch (Exception ex)
                {
                    // Because the failure is only logged, the loop goes on, and one failing item
                    // does not stop later ones.
                    p_registro.LogError(ex, "Falló una tarea.");
                }
            }
        }
    }

    /// <summary>
    ///     Configura los servicios en segundo plano.
    /// </summary>
    public static class ConfiguracionesDeTareas
    {
        public static void ConfiguraServiciosEnSegundoPlano(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddSingleton<RepositorioDeTareas>().AddHostedService<ServicioDeTareas>();
    }
}
