/*
 * Declares the duplex contracts: the subscription operations, the ActivateApp operation that
 * clients call, and the one-way callback that the service invokes on the subscribed client.
 */
using System.ServiceModel;

namespace PelviLin
{
    [ServiceContract]
    public interface ISubscriptionService
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe();
        [OperationContract(IsOneWay = true)]
        void Unsubscribe();

        /// <summary>
        /// This is the only two-way operation, so the caller gets the subscription state back.
        /// </summary>
        [OperationContract]
        bool IsSubscribed();
    }


    [ServiceContract(CallbackContract = typeof(IAppUtilityCallbackService))]
    public interface IAppUtilityService : ISubscriptionService
    {
        [OperationContract(IsOneWay = true)]
        void ActivateApp(string appId);
    }


    public interface IAppUtilityCallbackService
    {
        [OperationContract(IsOneWay = true)]
        void ActivateAppCallback(string appId);
    }
}
