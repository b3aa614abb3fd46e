/*
 * Groups the extension methods that wire services, MVC options and the request pipeline from the
 * two option objects. The service-side methods take ProveedorDeOpcionesDeInyeccion. They bind it
 * from configuration, register it as a singleton, and add its descriptors, modules, filters and
 * CORS origins. The pipeline-side methods take ProveedorDeOpcionesDeConfiguracion and add routing,
 * localization, CORS, authentication, authorization, custom middlewares, Swagger, request logging,
 * endpoints and static files.
 */
using System.Text.Json.Serialization;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Dalrazo.Inyecciones.Configuraciones
{
    /// <summary>
    ///     Configuraciones que usa el arranque.
    /// </summary>
    public static class ConfiguracionesDeArranque
    {
        public static void ConfiguraOpciones(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion)
        {
            // For the OrigenesPermitidos array, the configuration binder appends the configured
            // elements to those already present instead of replacing them.
            p_configuracion.GetSection("Opciones").Bind(p_opciones);
            // The same instance is registered, so anyone resolving it later sees changes made to
            // the object after this call.
            p_servicios.AddOptions().AddSingleton(p_opciones);
        }
        /// <summary>
        /// Appends every descriptor in the list, duplicates included. Entries added to the list
        /// after this call are not registered.
        /// </summary>
        public static void ConfiguraImpresiones(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.Add(p_opciones.Impresiones);
        public static void ConfiguraServicios(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.Add(p_opciones.Servicios);
        public static void ConfiguraRedes(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddHttpClient();
        /// <summary>
        /// The chained assignment sets both flags to true. Requests without a version get the
        /// default version, and supported versions are reported in response headers.
        /// </summary>
        public static void ConfiguraVersionado(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddApiVersioning(o => o.AssumeDefaultVersionWhenUnspecified = o.ReportApiVersions = true).AddMvc();
        public static void ConfiguraIdiomas(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddLocalization();
        public static void ConfiguraDocumentacion(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddEndpointsApiExplorer().AddSwaggerGen();
        /// <summary>
        /// The outer lambda runs lazily when CORS options are first built, and the origins are read
        /// then. With an empty array, no origin gets CORS headers.
        /// </summary>
        public static void ConfiguraCors(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins(p_opciones.OrigenesPermitidos).AllowAnyHeader().AllowAnyMethod()));
        public static void ConfiguraInyecciones(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
        {
            // The type argument is inferred as IModulo, so resolving IEnumerable<IModulo> returns
            // every module in list order.
            foreach (var modulo in p_opciones.Modulos)
                p_servicios.AddSingleton(modulo);
        }
        /// <summary>
        /// Enums are written as their names and accepted as names on input.
        /// </summary>
        public static void ConfiguraConversoresJson(this JsonOptions p_json, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_json.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        public static void ConfiguraFiltros(this MvcOptions p_mvc, ProveedorDeOpcionesDeInyeccion p_opciones)
        {
            // Filters are added by type, in list order, and apply to every MVC action.
            foreach (var filtro in p_opciones.Filtros)
                p_mvc.Filters.Add(filtro);
        }
        public static void ConfiguraMvc(this IMvcBuilder p_mvc, ProveedorDeOpcionesDeInyeccion p_opciones) => p_mvc.AddDataAnnotationsLocalization();
        public static void ConfiguraMiddlewares(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
        {
            // CORS sits after routing and before authentication and authorization, so preflight
            // requests are answered before auth runs. The custom middlewares run after
            // authorization.
            p_aplicacion.UseRouting().UseRequestLocalization().UseCors().UseAuthentication().UseAuthorization();
            foreach (var middleware in p_opciones.Middlewares)
                p_aplicacion.UseMiddleware(middleware);
        }
        public static void ConfiguraDocumentacion(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
            => p_aplicacion.UseSwagger().UseSwaggerUI();
        public static void ConfiguraTrazas(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
        {
            // One logger is created when the pipeline is built and shared by every request.
            var registro = p_aplicacion.ApplicationServices.GetRequiredService<ILoggerFactory>().CreateLogger("Trazas");
            p_aplicacion.Use(async (p_contexto, p_siguiente) =>
            {
                // Logging after next() records the final status code. If a later component throws,
                // this line is skipped.
                await p_siguiente();
                registro.LogInformation("{Metodo} {Ruta} {Estado}", p_contexto.Request.Method, p_contexto.Request.Path, p_contexto.Response.StatusCode);
            });
        }
        public static void ConfiguraConfiguraciones(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
            => p_aplicacion.UseEndpoints(p_rutas =>
            {
                p_rutas.MapControllers();
                // Results.Problem() with no arguments answers status 500 with an
                // application/problem+json body.
                p_rutas.Map("/Error", () => Results.Problem());
            });
        public static void ConfiguraArchivosEstaticos(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
            => p_aplicacion.UseStaticFiles();
    }
}
