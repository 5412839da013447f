/*
 * Wraps an MQTTnet client for a broker on port 1883. InitializeAsync keeps one long-lived
 * connection that subscribes to control topics. For each message on Isaac_AMR_control it queues
 * work onto Unity's main thread through UnityMainThreadDispatcher. PublishAsync does not use that
 * connection: each call connects, publishes one QoS 1 message and disconnects. StopAsync closes
 * only the long-lived client.
 */
using MQTTnet;
using System.Buffers;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;


public class MqttClientManager 
{
    /// <summary>
    /// Set only by InitializeAsync; it is null until then, which StopAsync allows for.
    /// </summary>
    private IMqttClient client;

    /// <summary>
    /// The broker's host: the environment variable MQTT_BROKER_HOST, else mqtt.broker.example.
    /// </summary>
    private static string BrokerHost => System.Environment.GetEnvironmentVariable("MQTT_BROKER_HOST") ?? "mqtt.broker.example";

    public async Task InitializeAsync()
    {
        var factory = new MqttClientFactory();
        client = factory.CreateMqttClient();
        // A random GUID suffix gives each connection a distinct client id, since an MQTT broker
        // drops an existing session when another client connects with the same id.
        var options = new MqttClientOptionsBuilder()
            .WithTcpServer(BrokerHost, 1883)
            .WithClientId("ue_amr_" + System.Guid.NewGuid().ToString())
            .Build();

        // This handler runs on MQTTnet's thread, so Unity objects are touched only inside the
        // enqueued action.
        client.ApplicationMessageReceivedAsync += async e =>
        {
            string topic = e.ApplicationMessage.Topic;
            var payloadBuffer = e.ApplicationMessage.Payload.ToArray();
            if (payloadBuffer == null)
            {
                return;
            }

            string payload = System.Text.Encoding.UTF8.GetString(payloadBuffer);

            if (topic.Equals("Isaac_AMR_control"))
            {
                // Reserializing with Formatting.None strips whitespace. A payload that is not a
                // JSON object throws here, before anything is queued.
                string minifiedJson = JObject.Parse(payload).ToString(Formatting.None); // minify JSON if needed

                UnityMainThreadDispatcher.Enqueue(() =>
                {
                    // Both receivers get the same message: FollowsVDA receives the minified text
                    // as an order, and ActionStateSender receives the raw payload as instant
                    // actions.
                    UnityEngine.Object.FindObjectOfType<FollowsVDA>().ReceivedOrder(minifiedJson);
                    new ActionStateSender().ProcessInstantActionJson(payload);
                });

            }

            await Task.CompletedTask; // Make the async lambda awaitable
        };

        await client.ConnectAsync(options);
        // Messages on the second topic reach the handler but are ignored, because it only acts on
        // Isaac_AMR_control.
        var subOptions = factory.CreateSubscribeOptionsBuilder()
            .WithTopicFilter(f => f.WithTopic("Isaac_AMR_control").WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)) 
            .WithTopicFilter(f => f.WithTopic("Another_Topic").WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)) // Subscribe to another topic
            .Build();

        await client.SubscribeAsync(subOptions);
    }

    public async Task PublishAsync(string topic, string payload)
    {
        try
        {
            // The using declaration disposes this per-call client when the method exits.
            using var client = new MqttClientFactory().CreateMqttClient();
            await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(BrokerHost,1883).Build());

            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();

            await client.PublishAsync(message);
            await client.DisconnectAsync();
        }
        catch (System.Exception ex)
        {
            // Any connection or publish failure is logged and swallowed, so callers awaiting this
            // never see an exception.
            UnityEngine.Debug.LogError($"Publish error: {ex.Message}");
        }
    }

    public async Task StopAsync()
    {
        if (client != null)
            await client.DisconnectAsync();
    }
}
