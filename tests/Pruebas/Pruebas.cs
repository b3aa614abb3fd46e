/*
 * Integration tests that boot the sample application in memory. They check database selection,
 * CORS, error responses, attribute-declared generic registrations and the background queue. Each
 * test builds its own factory through a helper that fixes the environment, the "Bd" setting and
 * one configured allowed origin.
 */
using Dalrazo.Ejemplo;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Tareas.Repositorios;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrazo.Pruebas
{
    public interface IRepositorio<T> { }

    /// <summary>
    /// The first attribute declares an open-generic, scoped mapping. The second declares
    /// IRepositorio&lt;int&gt; as a singleton with int as its generic argument.
    /// </summary>
    [Servicio(typeof(IRepositorio<>))]
    [Servicio(typeof(IRepositorio<int>), TiposGenericos = [typeof(int)], Ambito = ServiceLifetime.Singleton)]
    public class Repositorio<T> : IRepositorio<T> { }

    public class Pruebas
    {
        private static WebApplicationFactory<Arranque> Aplicacion(string p_bd = "Sqlite", string p_entorno = "Production")
            => new WebApplicationFactory<Arranque>().WithWebHostBuilder(p => p.UseEnvironment(p_entorno).UseSetting("Bd", p_bd)
                .UseSetting("Opciones:OrigenesPermitidos:0", "http://cliente"));

        [Theory]
        [InlineData("Sqlite", "Microsoft.EntityFrameworkCore.Sqlite", "http://localhost:5001")]
        [InlineData("Oracle", "Oracle.EntityFrameworkCore", "http://cliente")]
        public async Task SaludaDesdeLaBdConfiguradaYPermiteElOrigen(string p_bd, string p_proveedor, string p_origen)
        {
            using var aplicacion = Aplicacion(p_bd);
            var cliente = aplicacion.CreateClient();
            cliente.DefaultRequestHeaders.Add("Origin", p_origen);
            var respuesta = await cliente.GetAsync("/saludos?nombre=Ana");
            Assert.Equal($"Hola, Ana, desde {p_proveedor}", await respuesta.Content.ReadAsStringAsync());
            Assert.Equal(p_origen, respuesta.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        /// <summary>
        /// In Development the error body is plain text, from the developer exception page. In
        /// Production it is a problem-details body.
        /// </summary>
        [Theory]
        [InlineData("Development", "text/plain")]
        [InlineData("Production", "application/problem+json")]
        public async Task UnNombreVacioDaUnError(string p_entorno, string p_tipo)
        {
            using var aplicacion = Aplicacion(p_entorno: p_entorno);
            var respuesta = await aplicacion.CreateClient().GetAsync("/saludos?nombre=");
            Assert.Equal(500, (int)respuesta.StatusCode);
            Assert.Equal(p_tipo, respuesta.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void RegistraLosServiciosGenericosMarcados()
        {
            using var aplicacion = Aplicacion();
            // Each call opens a fresh scope, so scoped registrations give new instances, while the
            // singleton int variant returns the same object every time.
            IRepositorio<T> Resuelve<T>() => aplicacion.Services.CreateScope().ServiceProvider.GetRequiredService<IRepositorio<T>>();
            Assert.IsType<Repositorio<string>>(Resuelve<string>());
            Assert.Same(Resuelve<int>(), Resuelve<int>());
        }

        [Fact]
        public async Task UnaTareaQueFallaNoDetieneLasSiguientes()
        {
            using var aplicacion = Aplicacion();
            var repositorio = aplicacion.Services.GetRequiredService<RepositorioDeTareas>();
            var terminada = new TaskCompletionSource();
            // The first item throws. The second completing within ten seconds shows the worker
            // survived; otherwise WaitAsync throws TimeoutException.
            repositorio.Agrega(_ => throw new InvalidOperationException());
            repositorio.Agrega(_ => { terminada.SetResult(); return Task.CompletedTask; });
            await terminada.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }
}
