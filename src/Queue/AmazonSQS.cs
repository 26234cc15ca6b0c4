/*
 * Sends and receives JSON text through an Amazon SQS queue. Initialization must run first. It
 * builds the SQS client from configured or environment credentials and resolves the queue URL.
 * Enqueue and Dequeue then use that client and URL, each blocking on the SDK's async calls.
 * Failures are logged and returned as false or an empty string instead of being thrown. Close
 * releases the client and can be called more than once.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using DordaTec.Common;
using DordaTec.Common.Queue;
using Newtonsoft.Json;
using System;
using System.Text;

namespace DordaTec.Common.Queue
{
    public class AmazonSQS : ITaskQueue
    {
        /// <summary>
        /// Kept across Initialization calls, so a later call without an access key still uses
        /// credentials set by an earlier one.
        /// </summary>
        AWSCredentials _credentials = null;
        AmazonSQSClient _client = null;
        string _queueUrl = null;

        public void Close()
        {
            _client?.Dispose();
            _client = null;
        }

        public string Dequeue()
        {
            try
            {
                if (_client == null)
                    throw new DordaTecException($"Client is not created");

                ReceiveMessageRequest receiveMessageRequest = new ReceiveMessageRequest();
                receiveMessageRequest.QueueUrl = _queueUrl;
                receiveMessageRequest.MaxNumberOfMessages = 1;   // 1 message only

                // Blocks the calling thread until the receive call finishes.
                var response = _client.ReceiveMessageAsync(receiveMessageRequest).Result;

                string JSONData = string.Empty;
                if (response.Messages.Count > 0)
                {
                    JSONData = response.Messages[0].Body;

                    // The message is deleted as soon as its body is read, so it is not delivered
                    // again even if the caller later fails to handle it. If the delete throws, the
                    // catch below returns an empty string instead of the body.
                    var deleteMessageRequest = new DeleteMessageRequest();
                    deleteMessageRequest.QueueUrl = _queueUrl;
                    deleteMessageRequest.ReceiptHandle = response.Messages[0].ReceiptHandle;
                    _client.DeleteMessageAsync(deleteMessageRequest).Wait();
                }

                return JSONData;
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<AmazonSQS>(ex, 393050);
            }

            // An empty string means either that no message came or that something failed; the
            // return value does not tell the two apart.
            return string.Empty;
        }

        public bool Enqueue(string JSONData)
        {
            try
            {
                if (_client == null)
                    throw new DordaTecException($"Client is not created");

                SendMessageRequest mess = new SendMessageRequest();
                mess.QueueUrl = _queueUrl;
                mess.MessageBody = JSONData;

                _client
                    .SendMessageAsync(mess)
                    .Wait();

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log<AmazonSQS>(GenerateListAllInnerExceptions(ex), Microsoft.Extensions.Logging.LogLevel.Error, 393051);
                Logger.ExceptionLog<AmazonSQS>(ex, 393052);
            }

            return false;
        }

        private string GenerateListAllInnerExceptions(Exception exc)
        {
            // Starts with the outer message without a line break, then adds each inner message
            // followed by one, so outer A with inner B gives AB and a newline.
            StringBuilder sb = new StringBuilder(exc.Message);

            for (Exception inner = exc.InnerException; inner != null; inner = inner.InnerException)
            {
                sb.AppendLine(inner.Message);
            }

            return sb.ToString();
        }

        public bool Initialization(string queueName)
        {
            try
            {
                // Region is required. The access and secret keys fall back to the AWS_ACCESSKEYID
                // and AWS_SECRETACCESSKEY environment variables when the settings leave them
                // empty.
                QueueSettings settings = DordaTecConfigService.GetConfig().QueueSettings;

                if (settings.Region == null)
                    throw new ArgumentNullException("Region");

                var region = RegionEndpoint.GetBySystemName(settings.Region);
                String accessKey = settings.AccessKey;
                String secretKey = settings.SecretKey;
                if (string.IsNullOrEmpty(accessKey))
                {
                    accessKey = Environment.GetEnvironmentVariable("AWS_ACCESSKEYID");
                }
                if (string.IsNullOrEmpty(secretKey))
                {
                    secretKey = Environment.GetEnvironmentVariable("AWS_SECRETACCESSKEY");
                }

                // Explicit credentials are built only when an access key was found; otherwise the
                // client gets the region alone and the SDK looks up credentials itself.
                if (!string.IsNullOrEmpty(accessKey))
                {
                    _credentials = new BasicAWSCredentials(accessKey, secretKey);
                }
                   
                // A client from an earlier Initialization is released before it is replaced.
                Close();
                if (_credentials != null)
                {
                    _client = new AmazonSQSClient(_credentials, region);
                }
                else
                {
                    _client = new AmazonSQSClient(region);
                }

                // A configured URL is used as is; otherwise the URL is looked up by queue name and
                // the configured account ID.
                if (string.IsNullOrEmpty(settings.URL))
                {
                    var describeQueueRequest = new GetQueueUrlRequest();
                    describeQueueRequest.QueueName = queueName;
                    describeQueueRequest.QueueOwnerAWSAccountId = settings.AWSAccountID;
                    var describeQueueResponse = _client.GetQueueUrlAsync(describeQueueRequest).Result;
                    _queueUrl = describeQueueResponse.QueueUrl;
                }
                else
                {
                    _queueUrl = settings.URL;
                }


                return true;
            }
            catch (Exception ex)
            {
                // A failure leaves no client, so Enqueue and Dequeue fail until an Initialization
                // call succeeds.
                Close();
                Logger.ExceptionLog<AmazonSQS>(ex, 393053);
            }

            return false;
        }

        public bool SubscriptionOnQueue(TaskQueueSubscription callback)
        {
            throw new DordaTecException("It's not impemented");
        }
    }
}
