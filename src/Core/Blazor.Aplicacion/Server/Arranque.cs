/*
 * Prepares an ASP.NET Core host: it registers services and then builds the request pipeline, using
 * module instances supplied by a subclass. ConfigureServices builds an injection options object
 * from configuration, environment and Modulos. It runs a fixed chain of extension calls over the
 * service collection with those options, adds each module's assembly to MVC, and registers every
 * exported type marked with ServicioAttribute under the lifetime the attribute names. Configure
 * follows the same pattern: it builds application options, picks error handling by environment,
 * then applies the remaining pipeline extensions. Both option builders are virtual, so a subclass
 * can replace the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Dalrazo.Autenticacion.Servicios;
using Dalrazo.Bd.Configuraciones.OpcionesDeInyeccionDeBd;
using Dalrazo.Bd.Servicios;
using Dalrazo.Bd.Servicios.Oracle;
using Dalrazo.Bd.Servicios.Sqlite;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Inyecciones.Modelos;
using Dalrazo.Tareas.Repositorios;
using Dalrazo.Tareas.Servicios;
using Microsoft.AspNetCore.Http;

namespace Dalrazo.Blazor.Aplicacion.Server
{
    /// <summary>
    ///     Clase abstracta que configura el proceso de inyección de dependencias y configura la aplicación.
    /// </summary>
    public abstract partial class Arranque
    {
        /// <summary>
        /// Set once by the constructor and read only by ConfigureServices; Configure uses the
        /// environment the host passes to it instead.
        /// </summary>
        private readonly IConfiguration configuracion;
        private readonly IWebHostEnvironment entorno;

        /// <summary>
        ///     Modulos que se usan en la aplicación.
        /// </summary>
        protected abstract IEnumerable<IModulo> Modulos { get; }

        public Arranque(IConfiguration p_configuracion, IWebHostEnvironment p_entorno)
        {
            configuracion = p_configuracion;
            entorno = p_entorno;
        }

        /// <summary>
        ///     Configura la inyección de dependencias.
        /// </summary>
        public void ConfigureServices(IServiceCollection p_servicios)
        {
            // Modulos is abstract and is read here, again when adding application parts and again
            // in Configure; each read runs the subclass getter anew.
            var opciones = DameOpcionesDeInyeccionDeServicios(configuracion, entorno, Modulos);
            ConfiguraServicios(p_servicios, opciones);
        }

        /// <summary>
        ///     Devuelve las opciones de configuración del proceso de inyección de dependencias.     
        /// </summary>
        protected virtual ProveedorDeOpcionesDeInyeccion DameOpcionesDeInyeccionDeServicios
        (
            IConfiguration p_configuracion, IWebHostEnvironment p_entorno, IEnumerable<IModulo> p_modulos
        ) => DameOpcionesDeInyeccionDeServiciosPorDefecto(p_configuracion, p_entorno, p_modulos);

        /// <summary>
        ///     Ajusta las opciones de inyección de dependencias del proyecto.
        /// </summary>
        /// <remarks>
        ///     Método para personalizar la inyección de dependencias.
        /// </remarks>
        protected virtual void AjustarOpcionesDeInyeccionDeServiciosPorDefecto
        (
            ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion, IWebHostEnvironment p_entorno,
            IEnumerable<IModulo> p_modulos
        ) { }

        /// <summary>
        ///     Configura la inyección de dependencias de la aplicación usando las opciones pasadas.
        /// </summary>
        private void ConfiguraServicios(IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
        {
            p_servicios.AddHttpContextAccessor();

            p_servicios.ConfiguraOpciones(p_opciones, configuracion);

            p_servicios.ConfiguraServiciosEnSegundoPlano(p_opciones);

            p_servicios.ConfiguraBd(p_opciones);

            p_servicios.ConfiguraEF(p_opciones);

            p_servicios.ConfiguraImpresiones(p_opciones);

            p_servicios.ConfiguraRedes(p_opciones);

            p_servicios.ConfiguraAutorizacion(p_opciones);

            p_servicios.ConfiguraAutenticacion(p_opciones);

            p_servicios.ConfiguraVersionado(p_opciones);

            p_servicios.ConfiguraUnidadesDeTrabajo(p_opciones);

            p_servicios.ConfiguraIdiomas(p_opciones);

            p_servicios.ConfiguraDocumentacion(p_opciones);

            p_servicios.ConfiguraCors(p_opciones);

            p_servicios.ConfiguraServicios(p_opciones);

            p_servicios.ConfiguraInyecciones(p_opciones);

            // JSON converters and MVC filters are attached through the builder returned by AddMvc,
            // so they reach every controller MVC discovers, including those in module assemblies.
            var constructorDeMvc = p_servicios.AddMvc().AddJsonOptions(o => o.ConfiguraConversoresJson(p_opciones))
                                              .AddMvcOptions(o => o.ConfiguraFiltros(p_opciones));

            constructorDeMvc.ConfiguraMvc(p_opciones);

            // Adding each module's assembly as an application part is what lets MVC find
            // controllers declared there; two modules in one assembly add it twice.
            foreach( var modulo in Modulos)
                constructorDeMvc.AddApplicationPart(modulo.GetType().Assembly);

            // Al final, múltiples implementaciones para un servicio se registran en orden.
            var tiposQueNecesitanRegistro = 
                BuscaEnsambladosConTiposDecoradosCon<ServicioAttribute>().ToArray()
                                                                         .SelectMany(p_ensamblado => 
                                                                                         { try { return p_ensamblado.GetExportedTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.OfType<Type>(); } })
                                                                                         .Select(p_tipo => 
                                                                                         ( Tipo: p_tipo
                                                                                         , Atributos: p_tipo.GetCustomAttributes<ServicioAttribute>()))
                                                                                         .Where(p => p.Atributos.Any());
             
            // ToArray fixes the set of matching assemblies first; their exported types are then
            // read again and filtered down to types that have at least one ServicioAttribute. When
            // loading fails, the partial type list from the exception is used, and OfType drops
            // the null slots left by types that could not be loaded.
            foreach (var tipoQueNecesitaRegistro in tiposQueNecesitanRegistro)
            {
                var tipo = tipoQueNecesitaRegistro.Tipo;

                // One registration is made per attribute. Add rather than TryAdd is used, so
                // repeated registrations of a service accumulate: a single resolution gets the
                // last one, and IEnumerable resolution returns all of them in registration order.
                foreach(var atributo in tipoQueNecesitaRegistro.Atributos)
                {
                    var tipoParaAtributo = tipo;
                    // Closes an open generic implementation when the attribute targets a closed
                    // service. For example, Repo<> with Para IRepo<Cliente> and TiposGenericos
                    // holding Cliente registers Repo<Cliente>. When both are open, the open
                    // mapping is registered as is, and a count mismatch makes MakeGenericType
                    // throw.
                    if (tipo.IsGenericTypeDefinition && !atributo.Para.IsGenericTypeDefinition)
                        tipoParaAtributo = tipo.MakeGenericType(atributo.TiposGenericos);

                    // A lifetime value outside the three named cases matches nothing and the
                    // attribute is skipped silently.
                    switch (atributo.Ambito)
                    {
                        case ServiceLifetime.Transient: p_servicios.AddTransient(atributo.Para, tipoParaAtributo); break;
                        case ServiceLifetime.Scoped: p_servicios.AddScoped(atributo.Para, tipoParaAtributo); break;
                        case ServiceLifetime.Singleton: p_servicios.AddSingleton(atributo.Para, tipoParaAtributo); break;
                    }
                }
            }
        }

        /// <summary>
        ///     Configura la aplicación.
        /// </summary>
        public void Configure(IApplicationBuilder p_aplicacion, IWebHostEnvironment p_entorno)
        {            
            var opciones = DameOpcionesDeConfiguracionDeAplicacion(p_entorno, Modulos);
            ConfiguraAplicacion(p_aplicacion, p_entorno, opciones);
        }

        /// <summary>
        ///     Devuelve las opciones de configuración de la aplicación.     
        /// </summary>
        protected virtual ProveedorDeOpcionesDeConfiguracion DameOpcionesDeConfiguracionDeAplicacion( IWebHostEnvironment p_entorno,
                                                                                                      IEnumerable<IModulo> p_modulos)
            => DameOpcionesDeConfiguracionDeAplicacionPorDefecto(p_entorno, p_modulos);

        /// <summary>
        ///     Ajusta las opciones de configuración de la aplicación del proyecto.
        /// </summary>
        /// <remarks>
        ///     Método para personalizar la configuración de la aplicación.
        /// </remarks>
        protected virtual void AjustarOpcionesDeConfiguracionDeAplicacionPorDefecto
        (
            ProveedorDeOpcionesDeConfiguracion p_opciones, IWebHostEnvironment p_entorno, IEnumerable<IModulo> p_modulos
        ) { }

        /// <summary>
        ///     Configura la aplicación pasada usando las opciones establecidas.  
        /// </summary>
        private void ConfiguraAplicacion
        (
            IApplicationBuilder p_aplicacion, IWebHostEnvironment p_entorno, ProveedorDeOpcionesDeConfiguracion p_opciones
        )
        {
            // Error handling is added before the other middlewares so that it wraps them. Outside
            // development, failures re-execute the /Error path, and requests are redirected to
            // HTTPS with HSTS headers.
            if (p_entorno.IsDevelopment())
            {
                p_aplicacion.UseDeveloperExceptionPage();
            }
            else
                p_aplicacion.UseHttpsRedirection()
                            .UseExceptionHandler("/Error")
                            .UseHsts();

            p_aplicacion.ConfiguraMiddlewares(p_opciones);
            p_aplicacion.ConfiguraDocumentacion(p_opciones);
            p_aplicacion.ConfiguraTrazas(p_opciones);
            p_aplicacion.ConfiguraConfiguraciones(p_opciones);
            p_aplicacion.ConfiguraArchivosEstaticos(p_opciones);
        }
        
        /// <summary>
        ///     Busca ensamblados que contengan tipos que están decorados con el tipo de atributo pasado.
        /// </summary>
        private static IEnumerable<Assembly> BuscaEnsambladosConTiposDecoradosCon<T>() where T : Attribute
        {
            // Only assemblies already loaded into the domain when startup runs are scanned; an
            // assembly that has not been loaded yet contributes no services.
            foreach(var ensamblado in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies cannot list exported types, so they are skipped rather than
                // queried.
                if (ensamblado.IsDynamic) continue;

                Type[] tipos = null;
                try
                {
                    tipos = ensamblado.GetExportedTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // On a partial load the exception still carries the types that did load, with
                    // null entries for the rest. That is why the test below uses a
                    // null-conditional call compared with true.
                    tipos = ex.Types;
                }

                if (tipos is not null &&                    
                    tipos.Any(p_tipo => p_tipo?.GetCustomAttributes<T>().Any() == true))
                    yield return ensamblado;
            }
        }
    }
}
