namespace Dalrazo.Inyecciones.Atributos
{
    /// <summary>
    ///     Registra la clase en la inyección de dependencias.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServicioAttribute(Type p_para) : Attribute
    {
        /// <summary>
        /// AllowMultiple lets one class be registered for several service types, each with its own
        /// lifetime.
        /// </summary>
        public Type Para { get; } = p_para;
        public ServiceLifetime Ambito { get; set; } = ServiceLifetime.Scoped;
        public Type[] TiposGenericos { get; set; } = [];
    }
}
