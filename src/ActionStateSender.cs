/*
 * Builds action-status messages as JSON and publishes them over MQTT to the AMR_Isaac_state topic.
 * Each message holds a one-element actions array with id, type, status, description and reference
 * fields. ProcessInstantActionJson reports every action of an incoming instant-action message as
 * RUNNING. SendCancelOrder reports a cancel as FINISHED in a form that a coroutine can yield on.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

public class ActionStateSender
{
    /// <summary>
    /// Only PublishAsync is used, and it opens a new broker connection for every message.
    /// </summary>
    private readonly MqttClientManager mqttClientManager = new MqttClientManager();

    // Converts received InstantAction message and changes state to "RUNNING" before re-transmitting
    public async void ProcessInstantActionJson(string json)
    {
        try
        {
            // Malformed JSON throws here and is caught below, so nothing is sent.
            var instantAction = JsonConvert.DeserializeObject<InstantActionData>(json);

            foreach (var action in instantAction.Actions)
            {
                // Each send is awaited before the next, so statuses go out in list order.
                await SendActionStateAsync(
                    action,
                    null, // No referenceId for instantAction
                    null, // No referenceType for instantAction
                    "RUNNING",
                    "Action received and is being executed"
                );
            }

        }
        catch (Exception ex)
        {
            Debug.LogError($"Error processing instantAction: {ex.Message}");
        }
    }

    public async Task SendActionStateAsync(
        ActionData action,
        string referenceId,
        string referenceType,
        string actionStatus,
        string resultDescription)
    {
        // The property names become the JSON keys as written, giving
        // {"actions":[{"actionId":...,"referenceId":...}]}; Json.NET writes null reference fields
        // as null by default.
        var state = new
        {
            actions = new[]
            {
                new
                {
                    actionId = action.ActionId,
                    actionType = action.ActionType,
                    actionStatus = actionStatus,
                    resultDescription = resultDescription,
                    referenceId = referenceId,
                    referenceType = referenceType
                }
            }
        };

        string jsonState = JsonConvert.SerializeObject(state); 
        await mqttClientManager.PublishAsync(
            "AMR_Isaac_state",
            jsonState
        );
    }

    public IEnumerator SendCancelOrder(Node node, ActionData action)
    {
        // Unity does not wait on a Task, so the coroutine waits until the publish is done.
        var sendTask = SendActionStateAsync(
            action,
            node.NodeId,
            Node.NodeType.NODE.ToString(),
            "FINISHED",
            "Action received and is being canceled"
        );
        yield return new WaitUntil(() => sendTask.IsCompleted);
    }

}
