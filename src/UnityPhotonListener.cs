/*
 * Links a Photon client to the visualizers. The constructor subscribes to the client's events. A
 * request-action event shows each available action with a callback that answers the request. A
 * result event wraps the message data in a Result and queues it. Other event codes are only
 * logged.
 */
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain.Data;
using Nest.Core.Domain.Messages;
using Nest.Photon;
using Nest.Photon.Events;
using UnityEngine;

public class UnityPhotonListener
{
    private const byte RequestActionEvent = 50;
    private const byte ResultEvent = 52;

    private PhotonClient client;
    private IActionVisualizer actionVisualizer;
    private IResultVisualizer resultVisualizer;

    private int clientNr => client.PlayerNr;

    public UnityPhotonListener(PhotonClient client, IActionVisualizer actionVisualizer, IResultVisualizer resultVisualizer)
    {
        this.client = client;
        this.actionVisualizer = actionVisualizer;
        this.resultVisualizer = resultVisualizer;

        client.OnReceiveEvent += OnReceivePhotonEvent;
    }

    private void OnReceivePhotonEvent(byte code, int sender, Nest.Networking.Messages.NetworkMessage message)
    {
        // Every received event is logged, including codes that are otherwise ignored.
        Debug.Log($"[Photon] Received event #{code} from {sender} | {message.MessageCode}");
        switch (code)
        {
            case RequestActionEvent:
                var actionMsg = message as Nest.Networking.Messages.RequestActionMessage;
                
                actionMsg.AvailableActions.ToList().ForEach(a =>
                {
                    // Each callback captures its own message and action, so the reply carries that
                    // request's id and the chosen ability's id.
                    actionVisualizer.VisualizeAction(a, parameters => Act(actionMsg.Id, a.AbilityId, parameters));
                });
                break;
            case ResultEvent:
                var resultMsg = message as Nest.Networking.Messages.ResultMessage;
                // Each Photon result is wrapped as a Result for the visualizer.
                var result = new Nest.Core.Domain.Result
                {
                    ResultData = resultMsg.MessageData,
                    Id = resultMsg.ResultId
                };
                resultVisualizer.Visualize(result);
                break;
        }
    }
    
    

    private void Act(int requestId, int abilityId, object[] parameters)
    {
        // The reply is sent to every room member as a ResponsePhotonEvent holding the request id,
        // ability id and selected parameters.
        client.SendMessageToAll(new ResponsePhotonEvent(requestId, abilityId, parameters));
    }
}
