/*
 * Holds the latest order parsed from JSON and exposes its fields, falling back to "" or 0 while no
 * order is held. CancelOrder stops the PathMover's movement and forgets the order.
 */
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;

public class OrderProcessor
{
    private OrderData currentOrder;
    private readonly PathMover pathMover;
    public OrderData CurrentOrder => currentOrder;
    public string CurrentMapId => currentOrder?.MapId ?? "";
    public string LastNodeId => currentOrder?.LastNodeId ?? "";
    public string OrderId => currentOrder?.OrderId ?? "";
    public int LastNodeSequenceId => currentOrder?.LastNodeSequenceId ?? 0;
    public string SerialNumber => currentOrder?.SerialNumber ?? "";

    public OrderProcessor(PathMover pathMover)
    {
        this.pathMover = pathMover;
    }

    public async void ProcessOrderJson(string json)
    {
        try
        {
            // Deserialization runs on a thread-pool thread. The order is replaced only on success,
            // and on an exception the previous order is kept.
            var data = await Task.Run(() => JsonConvert.DeserializeObject<OrderData>(json));
            currentOrder = data;
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error processing order JSON: {ex.Message}");
        }

    }

    public void CancelOrder()
    {
        // Reset pathMover state
        if (pathMover != null)
        {
            // Stops the move coroutine, so no further node or edge actions start from it.
            pathMover.CancelMove();
        }
        currentOrder = null;
    }
}
