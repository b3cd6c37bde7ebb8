using System;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

/// <summary>
/// Sends an extension request and handles the first response whose cmd equals Id.
/// </summary>
public abstract class TAExtensionRequest<T>
{
	// Smartfox constants
	private const string ResultCodeResponseParameter = "RESULT_CODE";
	private const string ResultMessageResponseParameter = "RESULT_MESSAGE";
	private const string ResultCodeOk = "OK";

	// Internal variables
	private SmartFox sf;
	private Action<T> onResponse;
	private SFSObject evtParams;

	// The response event most recently taken by a listener, so that it is handled only once.
	private static BaseEvent lastHandledEvent;

	/// <summary>
	/// The ID of this extension request as expect by the server.
	/// </summary>
	protected abstract string Id { get; }

	/// <summary>
	/// Converts the server response parameters into the response object.
	/// </summary>
	protected abstract T ProcessResponse(SFSObject evtParams);

	/// <summary>
	/// Abstract constructor of the extension request object.
	/// </summary>
	/// <param name="sf">The SmartFox object.</param>
	/// <param name="onResponse">The callback function.</param>
	public TAExtensionRequest(SmartFox sf, Action<T> onResponse)
	{
		this.sf = sf;
		this.onResponse = onResponse;
		this.Vars = new SFSObject();
	}

	/// <summary>
	/// A SFSObject that contains the variables that will be sent to the server.
	/// </summary>
	protected SFSObject Vars { get; private set; }

	/// <summary>
	/// Returns true if the request can be sent to the server, false otherwise.
	/// </summary>
	public bool IsAbleToSend { get { return sf != null && sf.IsConnected; } }

	/// <summary>
	/// Responses for other commands are ignored, and the listener stays attached for them.
	/// </summary>
	private void OnServerResponse(BaseEvent evt)
	{
		if (!IsResponseValid(evt))
		{
			return;
		}

		T response = ProcessResponse(evtParams);
		if (onResponse != null)
		{
			onResponse(response);
		}

		// After this the callback is gone and Vars is empty, so sending again carries no variables
		// and reports to no one.
		Cleanup();
	}

	private bool IsResponseValid(BaseEvent evt)
	{
		// evtParams is stored before the cmd check, so responses for other commands overwrite it
		// too.
		string cmd = (string)evt.Params["cmd"];
		evtParams = (SFSObject)evt.Params["params"];
		if (cmd != Id || evt == lastHandledEvent)
		{
			return false;
		}

		// Only the earliest listener that has the same Id takes the response; later ones wait for the next.
		lastHandledEvent = evt;
		sf.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnServerResponse);
		return true;
	}

	private void Cleanup()
	{
		onResponse = null;
		evtParams = null;
		Vars = new SFSObject();
	}

	/// <summary>
	/// Returns true if the server reported a successful result, logs the error otherwise.
	/// </summary>
	protected bool IsResponseOk(SFSObject evtParams)
	{
		// Only the exact string "OK" counts as success.
		bool isOk = evtParams.GetUtfString(ResultCodeResponseParameter) == ResultCodeOk;
		if (!isOk)
		{
			Debug.LogError("[Requests] " + Id + " failed, error=" + evtParams.GetUtfString(ResultMessageResponseParameter));
		}

		return isOk;
	}

	/// <summary>
	/// Send the request to the server.
	/// </summary>
	/// <param name="room">Specifies what room or zone to route this request to.</param>
	/// <returns>True if the request was sent successfully; false otherwise.</returns>
	public bool Send(Room room = null)
	{
		// Returns false without registering a listener.
		if (sf == null || !sf.IsConnected)
		{
			return false;
		}

		// The listener is added before sending so that a quick reply is not missed. Each Send adds
		// another listener.
		sf.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnServerResponse);
		SFSObjectExtensions.DoSendLimitCheck(Vars, "[Requests] " + Id);
		sf.Send(new ExtensionRequest(Id, Vars, room));
		return true;
	}
}
