using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in scene with the robot (FollowsVDA), and an in-process broker on 127.0.0.1:1883 that
/// keeps what is published.
/// </summary>
public sealed class Scene : IDisposable
{
    private static readonly MqttServer broker = StartBroker();
    private static readonly ConcurrentQueue<(string topic, JObject message)> published = new ConcurrentQueue<(string, JObject)>();

    private static volatile bool subscribed;

    public readonly GameObject robot = new GameObject("robot");

    public Scene()
    {
        published.Clear();
        subscribed = false;
        robot.AddComponent<FollowsVDA>();
    }

    private static MqttServer StartBroker()
    {
        Environment.SetEnvironmentVariable("MQTT_BROKER_HOST", "127.0.0.1");
        var options = new MqttServerOptionsBuilder().WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(1883).Build();
        var server = new MqttServerFactory().CreateMqttServer(options);
        server.InterceptingPublishAsync += e =>
        {
            published.Enqueue((e.ApplicationMessage.Topic, JObject.Parse(e.ApplicationMessage.ConvertPayloadToString())));
            return Task.CompletedTask;
        };
        server.ClientSubscribedTopicAsync += e =>
        {
            subscribed |= e.TopicFilter.Topic == "Isaac_AMR_control";
            return Task.CompletedTask;
        };
        server.StartAsync().Wait();
        return server;
    }

    /// <summary>Whether the robot has subscribed to the control topic since the scene was built.</summary>
    public static bool Subscribed => subscribed;

    /// <summary>Whether the robot's receiving client is connected.</summary>
    public static bool Listening => broker.GetClientsAsync().Result.Any(c => c.Id.StartsWith("ue_amr_"));

    /// <summary>Runs frames of 50 ms of game time until done holds; fails after 30 s of real time.</summary>
    public static void RunUntil(Func<bool> done)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            FrameLoop.Step(0.05f);
            Thread.Sleep(2);
        }
    }

    public static void Run(float seconds)
    {
        float end = Time.time + seconds;
        RunUntil(() => Time.time >= end);
    }

    /// <summary>Sends a control message once the robot listens; quotes may be written as '.</summary>
    public void Send(string json)
    {
        RunUntil(() => Subscribed);
        var message = new MqttApplicationMessageBuilder().WithTopic("Isaac_AMR_control").WithPayload(json.Replace('\'', '"')).Build();
        broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "tests" }).Wait();
    }

    public static JObject[] Messages(string topic) => published.Where(p => p.topic == topic).Select(p => p.message).ToArray();

    /// <summary>The states reported for an action, in the order they arrived.</summary>
    public static JToken[] States(string actionId) =>
        Messages("AMR_Isaac_state").SelectMany(m => m["actions"]).Where(a => (string)a["actionId"] == actionId).ToArray();

    public static JToken AwaitState(string actionId)
    {
        RunUntil(() => States(actionId).Length > 0);
        return States(actionId)[0];
    }

    public T Part<T>(string field) =>
        (T)typeof(FollowsVDA).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(robot.GetComponent<FollowsVDA>());

    public void Dispose()
    {
        FrameLoop.Quit();
        FrameLoop.Clear();
        RunUntil(() => broker.GetClientsAsync().Result.Count == 0);
    }
}
