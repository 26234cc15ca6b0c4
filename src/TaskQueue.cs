
/*
 * Defines a string callback delegate and a named queue contract: initialize by name, enqueue JSON
 * text, dequeue, subscribe a callback and close.
 */
namespace DordaTec.Common
{
    public delegate void TaskQueueSubscription(string data);

    public interface ITaskQueue
    {
        bool Initialization(string queueName);

        bool Enqueue(string JSONData);

        string Dequeue();

        void Close();

        bool SubscriptionOnQueue(TaskQueueSubscription callback);
    }
}
