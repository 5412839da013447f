/*
 * Runs the actions attached to route nodes and edges as Unity coroutines hosted on the owner
 * MonoBehaviour, and reports each action's outcome through ActionStateSender. ExecuteNodeActions
 * and ExecuteEdgeAction start ExecuteAction and wait for it to finish. They then publish the
 * resulting status and wait until that publish task completes. Pick and drop play an animation on
 * an AnimationControllerAPM found on the node's object, register a completion closure keyed by
 * action id, and wait up to 5 seconds. AnimationStateChanged, subscribed to the controller's
 * event, runs that closure when an END arrives for a pallet whose name contains the id. The
 * held-load fields persist across actions and decide which actions may run.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class ActionExecutor
{
    /// <summary>
    /// Completion closures keyed by action id, set by pick and drop and run by
    /// AnimationStateChanged on END. Removing an entry is also how WaitForAnimationTimeout learns
    /// that the animation finished.
    /// </summary>
    private Dictionary<string, Action> actionCompletionCallbacks = new Dictionary<string, Action>();
    /// <summary>
    /// Actions waiting for an animation END, keyed by action id. AnimationStateChanged matches
    /// entries by checking whether the pallet's name contains the key, which is why pick and drop
    /// put the action id into the pallet's name.
    /// </summary>
    private Dictionary<string, ActionData> executingActions = new Dictionary<string, ActionData>();
    private Dictionary<string, Coroutine> executingCoroutines = new Dictionary<string, Coroutine>();
    /// <summary>
    /// Controller used by the latest pick or drop. AnimationStateChanged reads it, and once
    /// CancelActions sets it to null, START events are ignored.
    /// </summary>
    private AnimationControllerAPM animationController = null;
    /// <summary>
    /// A non-empty id together with a non-COLUMN type means a load is held, which blocks every
    /// action except drop and clearTargetPalletType.
    /// </summary>
    private string currentPalletId = "";
    /// <summary>
    /// Set by pick from its palletType parameter and compared by drop. It is cleared by
    /// clearTargetPalletType, CancelActions and a drop that plays or finds no controller.
    /// </summary>
    private string currentPalletType = "";
    /// <summary>
    /// MonoBehaviour that hosts every coroutine this class starts or stops.
    /// </summary>
    private readonly MonoBehaviour owner;
    private readonly ActionStateSender actionStateSender = new ActionStateSender();

    /// <summary>
    /// Outcome handed back from ExecuteAction through a callback, because an iterator cannot return
    /// a value. The defaults describe a failure, so an action whose callback never runs is
    /// published as FAILED with "Unknown error".
    /// </summary>
    private class ExecutionResult
    {
        public bool IsActionSuccessful { get; set; } = false;
        public string ActionStatus { get; set; } = "FAILED";
        public string ResultDescription { get; set; } = "Unknown error";
    }

    public ActionExecutor(MonoBehaviour owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// Forgets the controller and the held load, so the next action is no longer blocked by a load.
    /// It does not stop coroutines or remove pending completion closures; WaitForAnimationTimeout
    /// also calls it on a timeout.
    /// </summary>
    public void CancelActions()
    {
        animationController = null;
        currentPalletId = "";
        currentPalletType = "";
    }

    /// <summary>
    /// Runs the node's actions one at a time in list order, and publishes each result with
    /// reference type NODE before the next action starts. A null node or null action list yields
    /// nothing.
    /// </summary>
    public IEnumerator ExecuteNodeActions(Node node)
    {
        if (node?.Actions != null)
        {
            foreach (var action in node.Actions)
            {
                var result = new ExecutionResult();
                // Yielding the started coroutine waits until ExecuteAction ends, so the lambda has
                // stored its result, if it was called, before the status is sent.
                yield return owner.StartCoroutine(ExecuteAction(action, node, (res) => result = res));
                if (actionStateSender != null)
                {
                    var sendTask = actionStateSender.SendActionStateAsync(
                        action,
                        node.NodeId,
                        "NODE",
                        result.ActionStatus,
                        result.ResultDescription
                    );
                    // Checks the async publish once per frame, so the next action starts only
                    // after this status has gone out or failed.
                    yield return new WaitUntil(() => sendTask.IsCompleted);
                }
            }
        }
    }

    /// <summary>
    /// Runs one action for an edge, using edge.Nodes[1] as the node for the controller lookup and
    /// the type checks, and publishes the result with reference type EDGE. A null edge, null edge
    /// id or null action ends at once without publishing anything.
    /// </summary>
    public IEnumerator ExecuteEdgeAction(Edge edge, ActionData action)
    {
        if (edge?.EdgeId == null || action == null)
        {
            yield break;
        }
        var result = new ExecutionResult();
        yield return owner.StartCoroutine(ExecuteAction(action, edge.Nodes[1], (res) => result = res));
        if (actionStateSender != null)
        {
            var sendTask = actionStateSender.SendActionStateAsync(
                action,
                edge.EdgeId,
                "EDGE",
                result.ActionStatus,
                result.ResultDescription
            );
            yield return new WaitUntil(() => sendTask.IsCompleted);
        }
    }

    /// <summary>
    /// The result depends on msg alone: a null or empty msg gives FINISHED with a fixed success
    /// text, anything else gives FAILED with msg as the description. For example, "Pallet not found
    /// at current position, cannot place." yields IsActionSuccessful false. The action argument is
    /// not read.
    /// </summary>
    void CompleteCallback(ActionData action, Action<ExecutionResult> callback, string msg = "")
    {
        if (callback != null)
        {
            bool isSuccessful = string.IsNullOrEmpty(msg);
            var result = new ExecutionResult
            {
                IsActionSuccessful = isSuccessful,
                ActionStatus = isSuccessful ? "FINISHED" : "FAILED",
                ResultDescription = isSuccessful ? "Action completed successfully." : msg
            };
            callback(result);
        }
    }

    /// <summary>
    /// Dispatches on ActionType and reports the outcome through callback. Most failures report in
    /// the same frame, while successes wait at least one frame or an animation.
    /// </summary>
    private IEnumerator ExecuteAction(ActionData action, Node node, Action<ExecutionResult> callback)
    {
        // Checked before the switch, so a loaded robot reports failure right away for anything but
        // a drop or clearTargetPalletType.
        if (!string.IsNullOrEmpty(currentPalletId) && !string.IsNullOrEmpty(currentPalletType) && currentPalletType != "COLUMN" && action.ActionType != "drop" && action.ActionType != "clearTargetPalletType")
        {
            const string msg = "Currently carrying a load, cannot perform action.";
            CompleteCallback(action, callback, msg);
        }
        else
        {
            // Reached when no load other than a COLUMN is held, or when the action is drop or
            // clearTargetPalletType.
            switch (action.ActionType)
            {
                // Clears the held-load state without any animation and reports success in the same
                // frame.
                case "clearTargetPalletType":
                    {
                        currentPalletId = "";
                        currentPalletType = "";
                        CompleteCallback(action, callback);
                        break;
                    }
                // An empty palletType leaves currentPalletType unchanged. Only a pick with a type
                // other than COLUMN looks up a controller, first on the node object itself and
                // then in its children.
                case "pick":
                    {
                        string palletType = "";
                        foreach (var param in action.ActionParameters)
                        {
                            if (param.Key == "palletType")
                            {
                                palletType = param.Value.ToString();
                                if (palletType != "")
                                {
                                    currentPalletType = palletType;
                                }
                            }
                        }
                        // Reset so that a COLUMN pick, which skips the lookup, takes the
                        // no-animation path below.
                        animationController = null;
                        if (palletType != "COLUMN")
                        {
                            animationController = node.NodeObj.GetComponent<AnimationControllerAPM>();
                            if (animationController == null)
                                animationController = node.NodeObj.transform.GetComponentInChildren<AnimationControllerAPM>();
                            if (animationController == null || animationController.pallet == null)
                            {
                                Debug.LogWarning($"troley type {palletType} not found at {node.NodeObj.name}.");
                            }
                            else if (animationController != null)
                            {
                                // The action id goes into the pallet's name so that the END event
                                // can be matched back to this action; for example, ActionId "a7"
                                // names the pallet "Palleta7".
                                currentPalletId = "Pallet" + action.ActionId;
                                animationController.pallet.name = currentPalletId;
                            }
                        }
                        else
                        {
                            // A COLUMN load has no scene pallet here, so only its id is recorded;
                            // a later drop's START handler looks up a GameObject by this name.
                            currentPalletId = $"load{action.ActionId}";
                        }

                        // Without a controller the pick reports success after about one frame and
                        // plays no animation.
                        if (animationController == null)
                        {
                            yield return new WaitForSeconds(Time.deltaTime);
                            CompleteCallback(action, callback);
                            break;
                        }
                        else
                        {
                            // GetAnimationDuration returns 0 when the object has no Animator, so
                            // this path finishes without playing BarU.
                            if (animationController.GetAnimationDuration("BarU") <= 0)
                            {
                                yield return new WaitForSeconds(Time.deltaTime);
                                CompleteCallback(action, callback);
                                break;
                            }
                            else
                            {
                                // Unsubscribing first keeps the handler from being added twice
                                // when the same controller serves several picks or drops, so one
                                // END invokes it once.
                                animationController.OnAnimationStateChanged -= AnimationStateChanged;
                                animationController.OnAnimationStateChanged += AnimationStateChanged;
                                animationController.AttachPalletToFork();

                                // Runs on END: restores the pallet's name to currentPalletId and
                                // reports success.
                                actionCompletionCallbacks[action.ActionId] = () =>
                                {
                                    animationController.pallet.name = currentPalletId;
                                    CompleteCallback(action, callback); 
                                };

                                // Registered before OnKey1 so that an END raised by the animation
                                // can find this action.
                                executingActions[action.ActionId] = action;
                                animationController.OnKey1();
                                // Waits up to 5 seconds and stops early once the closure above has
                                // been run and removed. Failure is reported only if the action is
                                // still pending when the time runs out.
                                yield return owner.StartCoroutine(WaitForAnimationTimeout(action.ActionId, "BarU", 5f, () =>
                                {
                                    CompleteCallback(action, callback, "Pick operation timed out, did not receive animation completion signal.");
                                }));
                            }
                        }
                        break;
                    }
                // Checks run in this order: the requested type against the held type, then against
                // the node's type, then the node's controller and pallet. BarD plays only after
                // all of them pass.
                case "drop":
                    {
                        string palletType = "";
                        string blockAction = "";
                        foreach (var param in action.ActionParameters)
                        {
                            if (param.Key == "palletType")
                            {
                                palletType = param.Value.ToString();
                            }
                            else if (param.Key == "blockAction")
                            {
                                blockAction = param.Value.ToString();
                            }
                        }
                        // For example, palletType "TRAY" while holding "COLUMN" fails here. An
                        // empty palletType skips both type checks.
                        if (palletType != "" && currentPalletType != palletType)
                        {
                            string msg = $"{node.NodeName} is of type {palletType}, currently carrying type {currentPalletType}, cannot place.";
                            CompleteCallback(action, callback, msg);
                            break;
                        }
                        else if (palletType != "" && node.Type.ToString() != palletType)
                        {
                            string msg = $"{node.NodeName} is of type {node.Type.ToString()}, cannot place type {palletType}.";
                            CompleteCallback(action, callback, msg);
                            break;
                        }

                        // Unlike pick, this lookup happens for every pallet type, including
                        // COLUMN.
                        animationController = node.NodeObj.GetComponent<AnimationControllerAPM>();
                        if (animationController == null)
                            animationController = node.NodeObj.transform.GetComponentInChildren<AnimationControllerAPM>();
                        // Without a controller the load is released and success is reported after
                        // about one frame.
                        if (animationController == null)
                        {
                            currentPalletId = "";
                            currentPalletType = "";
                            yield return new WaitForSeconds(Time.deltaTime);
                            CompleteCallback(action, callback);
                            break;
                        }
                        else
                        {
                            // With no pallet at the node the drop fails whether or not palletType
                            // is given; only the message differs.
                            if (animationController.pallet == null)
                            {
                                if (palletType == "" && animationController.pallet == null)
                                {
                                    string msg = $"Current position {node.NodeName} is of type {node.Type.ToString()}, pallet not specified, cannot place.";
                                    CompleteCallback(action, callback, msg);
                                    break;
                                }
                                else if (palletType != "")
                                {
                                    const string msg = "Pallet not found at current position, cannot place.";
                                    CompleteCallback(action, callback, msg);
                                    break;
                                }
                            }
                            else if (animationController.pallet.name != currentPalletId)
                            {
                                // The node's pallet must still carry the name pick gave it; for
                                // example, after a pick with ActionId "a7" it must be "Palleta7".
                                const string msg = "Held pallet does not match, cannot place.";
                                CompleteCallback(action, callback, msg);
                                break;
                            }

                            // As with pick, a controller without an Animator gives 0 and skips the
                            // animation; the load state is kept on this path.
                            if (animationController.GetAnimationDuration("BarD") <= 0)
                            {
                                yield return new WaitForSeconds(Time.deltaTime);
                                CompleteCallback(action, callback);
                                break;
                            }
                            else
                            {
                                animationController.OnAnimationStateChanged -= AnimationStateChanged;
                                animationController.OnAnimationStateChanged += AnimationStateChanged;

                                // The load state is cleared before the animation plays, so a
                                // timeout still leaves nothing held.
                                animationController.DetachPallet();
                                currentPalletId = "";
                                currentPalletType = "";
                                // On END, a non-empty blockAction replaces the node's actions with
                                // one action of that type, whose id is "BlockPallet_" plus the
                                // node id. The node's type then becomes TRAY and success is
                                // reported.
                                actionCompletionCallbacks[action.ActionId] = () =>
                                {
                                    if (blockAction != "")
                                    {
                                        node.Actions = new List<ActionData>
                                        {
                                            new ActionData
                                            {
                                                ActionType = blockAction,
                                                BlockingType = "NONE",
                                                ActionId = "BlockPallet_" + node.NodeId,
                                                ActionParameters = new Dictionary<string, object>()
                                            }
                                        };
                                    }
                                    node.Type = Node.NodeType.TRAY;
                                    CompleteCallback(action, callback);
                                };
                                executingActions[action.ActionId] = action;
                                // Renames the pallet with this drop's id so that the END can be
                                // matched to this action.
                                animationController.pallet.name = "Pallet" + action.ActionId;
                                animationController.OnKey2();
                                yield return owner.StartCoroutine(WaitForAnimationTimeout(action.ActionId, "BarD", 5f, () =>
                                {
                                    CompleteCallback(action, callback, "Drop operation timed out, did not receive animation completion signal.");
                                }));
                            }
                        }
                        break;
                    }
                // Parses theta and vTheta. Parse failures are only logged and the parsed values
                // are not used, so this always reports success after about one frame.
                case "setRfidPosition":
                    {
                        string theta = null;
                        string vTheta = null;
                        float angleDegrees = 0;
                        float angularVelocity = 0;
                        foreach (var param in action.ActionParameters)
                        {
                            switch (param.Key)
                            {
                                case "theta":
                                    theta = param.Value.ToString();
                                    break;
                                case "vTheta":
                                    vTheta = param.Value.ToString();
                                    break;
                                default:
                                    break;
                            }
                        }

                        // float.TryParse returns false for null, so a missing key also logs the
                        // error.
                        if (!float.TryParse(theta, out angleDegrees))
                        {
                            Debug.LogError("theta is null");
                        }
                        if (!float.TryParse(vTheta, out angularVelocity))
                        {
                            Debug.LogError("vTheta is null");

                        }

                        yield return new WaitForSeconds(Time.deltaTime);
                        CompleteCallback(action, callback);
                        break;
                    }
                // These types and any unknown type wait 10 seconds and then report success.
                case "gather":
                case "reset":
                case "focus":
                default:
                    {
                        yield return new WaitForSeconds(10f);
                        CompleteCallback(action, callback);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Adds Time.deltaTime each frame until timeout seconds have passed. It ends early once the
    /// closure for actionId is gone, which AnimationStateChanged does while handling END. If the
    /// action is still pending at the end, it clears the load state through CancelActions and then
    /// calls onTimeout.
    /// </summary>
    private IEnumerator WaitForAnimationTimeout(string actionId, string animationType, float timeout, System.Action onTimeout)
    {
        float elapsedTime = 0f;
        while (elapsedTime < timeout)
        {
            if (!actionCompletionCallbacks.ContainsKey(actionId))
            {
                if (!executingActions.ContainsKey(actionId))
                {
                    actionCompletionCallbacks.Remove(actionId);
                    actionCompletionCallbacks.Remove($"{actionId}_{animationType}");
                }
                yield break;
            }
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        if (executingActions.ContainsKey(actionId))
        {
            actionCompletionCallbacks.Remove($"{actionId}_{animationType}");
            // Clears the controller too, so a late START for this action is ignored.
            CancelActions();


            onTimeout?.Invoke();
        }
    }

    /// <summary>
    /// Handler for the controller's START and END events. It picks the pending action whose id
    /// appears in the pallet name; with several matches the last one iterated wins. With no match
    /// the action stays a blank ActionData, so neither inner branch acts.
    /// </summary>
    private void AnimationStateChanged(string status, string palletName)
    {
        ActionData action = new ActionData();
        foreach (var item in executingActions)
        {
            if (palletName.Contains(item.Key))
                action = item.Value;
        }
        string baseActionId="";
        switch (status)
        {
            case "START":
                // START is ignored once CancelActions has set the controller to null.
                if (animationController != null)
                {
                    switch (action.ActionType)
                    {
                        // A pick START puts currentPalletId back on the pallet and attaches the
                        // pallet to the fork again.
                        case "pick":
                            animationController.pallet.name = currentPalletId;
                            animationController.AttachPalletToFork();
                            break;
                        case "drop":
                            // For a COLUMN load, the scene object named currentPalletId is
                            // parented to the controller and placed at local position (0, 10, 0).
                            if (currentPalletType == "COLUMN")
                            {
                                GameObject pallet = GameObject.Find(currentPalletId);
                                if (pallet != null)
                                {
                                    pallet.transform.SetParent(animationController.transform);
                                    pallet.transform.localPosition = new Vector3(0, 10, 0);
                                }
                            }
                            else
                            {
                                // Removes every "_" + action id substring from the pallet's name.
                                animationController.pallet.name=animationController.pallet.name.Replace($"_{action.ActionId}", "");
                            }
                            break;
                    }
                }
                break;
            case "END":
                // Maps pick to BarU, drop to BarD and anything else to an empty string; this forms
                // the key suffix checked below.
                string animationType = (action.ActionType == "pick") ? "BarU" : ((action.ActionType == "drop") ? "BarD" : "");

                // Removes each pending action whose id appears in the pallet name, and
                // baseActionId ends as the last one removed.
                foreach (var item in executingActions.ToList())
                {
                    if (!palletName.Contains(item.Key)) continue;
                    if (executingCoroutines.ContainsKey(item.Key + "_" + animationType))
                    {
                        if (executingCoroutines[item.Key + "_" + animationType] == null) continue;
                        owner.StopCoroutine(executingCoroutines[item.Key + "_" + animationType]);
                    }
                    baseActionId=item.Key;
                    // Loops over a copy, so removing from the dictionary is safe.
                    executingActions.Remove(item.Key);
                }
                // The closure is removed before it runs, so a repeated END does not run it twice,
                // and WaitForAnimationTimeout sees the removal and stops.
                if (actionCompletionCallbacks.ContainsKey(baseActionId))
                {
                    Action callback = actionCompletionCallbacks[baseActionId];
                    actionCompletionCallbacks.Remove(baseActionId);
                    callback?.Invoke();
                }
                break;
        }
    }
}
