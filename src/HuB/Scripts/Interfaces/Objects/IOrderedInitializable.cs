namespace HuB.Scripts.Interfaces.Objects
{
    /// <summary>
    /// Initialized by the OrderedInitializer on the same object, one component after the other.
    /// </summary>
    public interface IOrderedInitializable
    {
        void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback);
        void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback);
    }
}
