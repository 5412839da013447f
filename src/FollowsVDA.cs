/*
 * Start builds the parts in dependency order (the executor, a path mover using it, an order
 * processor feeding the mover, then the senders and path drawer) and connects MQTT. Each Update
 * drains the main-thread dispatcher and starts one move per new order, after linking nodes to
 * scene objects and edges to node pairs. It then draws the path, derives velocity from the pose
 * change and reports about once a second. ReceivedOrder passes orders to the processor and handles
 * cancelOrder itself.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The robot's MonoBehaviour: builds its parts, follows the orders that arrive over MQTT and reports
/// its pose and velocity about once a second.
/// </summary>
public class FollowsVDA : MonoBehaviour
{
    public string serialNumber = "amr1";

    private readonly MqttClientManager mqttClientManager = new MqttClientManager();
    private ActionExecutor actionExecutor;
    private PathMover pathMover;
    private OrderProcessor orderProcessor;
    private VisualizationSender visualizationSender;
    private PathVisualizer pathVisualizer;
    private ActionStateSender actionStateSender;
    private OrderData startedOrder;
    private Vector3 lastPosition;
    private float lastHeading;
    private float sinceLastReport;

    private async void Start()
    {
        actionExecutor = new ActionExecutor(this);
        pathMover = new PathMover(this, actionExecutor);
        orderProcessor = new OrderProcessor(pathMover);
        visualizationSender = new VisualizationSender(transform, serialNumber);
        pathVisualizer = new PathVisualizer();
        actionStateSender = new ActionStateSender();
        pathMover.UpdateVdaThetaFromUnity(transform.eulerAngles.y);
        // Seeds the last pose so the first frame's velocity measures real motion, not a jump from
        // the origin.
        lastPosition = transform.position;
        lastHeading = transform.eulerAngles.y;
        await mqttClientManager.InitializeAsync();
    }

    private void Update()
    {
        UnityMainThreadDispatcher.Update();

        OrderData order = orderProcessor.CurrentOrder;
        // Compared by reference: the same order object starts only once, and one without nodes is
        // skipped and looked at again each frame.
        if (order != null && order != startedOrder && order.Nodes?.Length > 0)
        {
            startedOrder = order;
            foreach (var node in order.Nodes) node.NodeObj = GameObject.Find(node.NodeId);
            // Edge i gets nodes i and i+1 (e1 of S1→N2 gets S1 and N2), so there must be fewer
            // edges than nodes.
            for (int i = 0; i < order.Edges.Length; i++) order.Edges[i].Nodes = new[] { order.Nodes[i], order.Nodes[i + 1] };
            pathMover.StartMove(order.Nodes, order.Edges);
        }
        if (order != null) pathVisualizer.DrawPath(order.Nodes, order.Edges);

        float heading = transform.eulerAngles.y;
        visualizationSender.SetVelocity((transform.position - lastPosition) / Time.deltaTime,
            visualizationSender.NormalizeEulerAngle(heading - lastHeading) * Mathf.Deg2Rad / Time.deltaTime);
        lastPosition = transform.position;
        lastHeading = heading;

        sinceLastReport += Time.deltaTime;
        // Resetting to zero rather than subtracting 1 lets the period drift: with 0.016 s frames
        // the report comes on the 63rd frame, at 1.008 s.
        if (sinceLastReport >= 1f)
        {
            sinceLastReport = 0f;
            visualizationSender.SendVisualization();
            visualizationSender.SendState();
        }
    }

    /// <summary>
    /// A control message with "actions" holds instant actions; any other is an order.
    /// </summary>
    public void ReceivedOrder(string json)
    {
        JToken actions = JObject.Parse(json)["actions"];
        if (actions == null)
        {
            orderProcessor.ProcessOrderJson(json);
            return;
        }
        foreach (var action in actions.ToObject<List<ActionData>>().Where(a => a.ActionType == "cancelOrder"))
        {
            // Read before CancelOrder, falling back to an empty Node when there is no order or it
            // has no nodes.
            Node lastNode = orderProcessor.CurrentOrder?.Nodes?.LastOrDefault() ?? new Node();
            orderProcessor.CancelOrder();
            actionExecutor.CancelActions();
            StartCoroutine(actionStateSender.SendCancelOrder(lastNode, action));
        }
    }

    private async void OnApplicationQuit()
    {
        await mqttClientManager.StopAsync();
    }
}
