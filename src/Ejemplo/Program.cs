/*
 * Sample host: starts a web host whose startup supplies one module and an extra allowed CORS
 * origin. It also defines a DbContext and a controller whose reply names the EF provider in use.
 */
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Inyecciones.Modelos;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

Host.CreateDefaultBuilder(args).ConfigureWebHostDefaults(p_web => p_web.UseStartup<Dalrazo.Ejemplo.Arranque>()).Build().Run();

namespace Dalrazo.Ejemplo
{
    public class Arranque : Blazor.Aplicacion.Server.Arranque
    {
        /// <summary>
        /// Modulo lives in this assembly, so the DbContext scan finds and registers Contexto here.
        /// </summary>
        protected override IEnumerable<IModulo> Modulos => [new Modulo()];
        public Arranque(IConfiguration p_configuracion, IWebHostEnvironment p_entorno) : base(p_configuracion, p_entorno) { }
        protected override void AjustarOpcionesDeInyeccionDeServiciosPorDefecto
        (
            ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion, IWebHostEnvironment p_entorno,
            IEnumerable<IModulo> p_modulos
        ) => p_opciones.OrigenesPermitidos = ["http://localhost:5001"];
    }

    public class Modulo : IModulo { }

    public class Contexto : DbContext
    {
        /// <summary>
        /// Takes the non-generic DbContextOptions, the type the EF configuration registers.
        /// </summary>
        public Contexto(DbContextOptions p_opciones) : base(p_opciones) { }
    }

    [ApiController, Route("saludos")]
    public class SaludosController(Contexto p_contexto) : ControllerBase
    {
        /// <summary>
        /// An empty or missing name throws, which surfaces as a 500 response.
        /// </summary>
        [HttpGet]
        public string Saluda(string nombre) => string.IsNullOrEmpty(nombre)
            ? throw new ArgumentException("Falta el nombre.")
            : $"Hola, {nombre}, desde {p_contexto.Database.ProviderName}";
    }
}
