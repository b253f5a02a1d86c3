namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// A view model standing for another one (Instance), e.g. a dialog editing a list row.
    /// </summary>
    public class ProxyVM<T> : ViewModelBase
    {
        public ProxyVM(T instance)
        {
            Instance = instance;
        }

        public T Instance { get; private set; }
    }
}
