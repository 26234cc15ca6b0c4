namespace DordaTec.Common
{
    /// <summary>
    /// Standard interface for services 
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Registers this service.
        /// </summary>
        void Register();
    }
}
