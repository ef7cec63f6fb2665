namespace Caliburn.Micro
{
    /// <summary>
    /// How the container keeps an instance of a class marked [Regist]. Several names mean the same:
    /// Singleton, Single, InstancePerContainer, PerLifeTime and Multiple keep one instance; the rest
    /// make a new one on each resolve.
    /// </summary>
    public enum InstanceMode
    {
        Singleton, Single, InstancePerContainer, PerLifeTime, Multiple,
        PerRequest, PreRequest, InstancePerRequest, Prototype, PerResolve, Transient, Multi
    }

    /// <summary>
    /// Marks a class for registration when the container is built; ForType is the service it is
    /// registered as (the class itself when null).
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
    public sealed class RegistAttribute : System.Attribute
    {
        public RegistAttribute(InstanceMode mode)
        {
            Mode = mode;
        }

        public InstanceMode Mode { get; }

        public System.Type ForType { get; set; }
    }
}
