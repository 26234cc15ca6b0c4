/*
 * Checks the SQS queue wrapper against the SQS endpoint that the configuration points the SDK at.
 * CreateQueue makes a uniquely named queue with the configured credentials and region, then the
 * wrapper is initialized by queue name or by a configured URL before enqueueing and dequeueing.
 * The queue settings object is shared, so tests that change URL or Region restore it in a finally
 * block.
 */
using Amazon.SQS;
using DordaTec.Common.Queue;
using System;
using Xunit;

namespace DordaTec.Common.Tests
{
    /// <summary>
    /// Runs against moto's SQS server, which AWS_ENDPOINT_URL_SQS points the SDK at.
    /// </summary>
    public class QueueTests
    {
        static string CreateQueue(string name)
        {
            var settings = DordaTecConfigService.GetConfig().QueueSettings;
            // Uses the same keys and region as the wrapper, so the queue is created where the
            // wrapper will look for it.
            using (var client = new AmazonSQSClient(settings.AccessKey, settings.SecretKey, Amazon.RegionEndpoint.GetBySystemName(settings.Region)))
            {
                return client.CreateQueueAsync(name).Result.QueueUrl;
            }
        }

        [Fact]
        public void InitializationByName_EnqueueThenDequeue_RemovesTheMessages()
        {
            string name = "tasks-" + Guid.NewGuid().ToString("N");
            CreateQueue(name);
            var queue = new AmazonSQS();

            Assert.True(queue.Initialization(name));
            Assert.True(queue.Enqueue("{\"Job\":1}"));
            Assert.True(queue.Enqueue("{\"Job\":2}"));

            Assert.Equal("{\"Job\":1}", queue.Dequeue());
            Assert.Equal("{\"Job\":2}", queue.Dequeue());
            // Both messages came back in order and were removed; an empty queue gives an empty
            // string, not null.
            Assert.Equal("", queue.Dequeue());
        }

        [Fact]
        public void InitializationByConfiguredUrl_IgnoresTheName()
        {
            var settings = DordaTecConfigService.GetConfig().QueueSettings;
            // A configured URL makes the wrapper ignore the name passed to Initialization.
            settings.URL = CreateQueue("configured-" + Guid.NewGuid().ToString("N"));
            try
            {
                var queue = new AmazonSQS();
                Assert.True(queue.Initialization("no-such-queue"));
                Assert.True(queue.Enqueue("by url"));
                Assert.Equal("by url", queue.Dequeue());
            }
            finally
            {
                // Cleared so later tests resolve queues by name again.
                settings.URL = null;
            }
        }

        [Fact]
        public void WithoutInitializationOrRegion_NothingIsSent()
        {
            var queue = new AmazonSQS();
            // Before Initialization, Enqueue sends nothing and reports false, and Dequeue gives an
            // empty string.
            Assert.False(queue.Enqueue("lost"));
            Assert.Equal("", queue.Dequeue());
            // A name with no queue behind it fails initialization.
            Assert.False(queue.Initialization("no-such-queue"));

            string name = "region-" + Guid.NewGuid().ToString("N");
            CreateQueue(name);
            var settings = DordaTecConfigService.GetConfig().QueueSettings;
            string region = settings.Region;
            // With no region set, initialization fails even for a queue that exists.
            settings.Region = null;
            try
            {
                Assert.False(new AmazonSQS().Initialization(name));
            }
            finally
            {
                settings.Region = region;
            }
        }
    }
}
