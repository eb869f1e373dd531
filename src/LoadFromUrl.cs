/*
 * Queues JSON packets with Sentry auth headers and posts them one at a time from Update. Load
 * builds the headers, and AddToPool drops an exception-level packet whose exception value is
 * already queued. When the wait has passed and nothing is in flight, Update posts the head of
 * requestPool, and WaitForRequest removes that head only on success before clearing isSent. Failed
 * sends count up and each success cancels one; at three, sending pauses for thirty seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

class PackerData
{
	
	public string url = "";
	public JsonPacket packet = null;
	public Hashtable postHeader;
	
	public PackerData(string _url, JsonPacket _packet, Hashtable _postHeader)
	{
		url = _url;
		packet = _packet;
		postHeader = _postHeader;
		
	}
}

class LoadFromUrl : MonoBehaviour
{
	
	const float WAIT_TIME = 1;
	const float TRY_TO_CONNECT_TIME = 30;
	UTF8Encoding encoding;
	List<PackerData> requestPool = new List<PackerData>();
	/// <summary>
	/// startTime works as a running clock advanced by deltaTime, and finishTime is the clock value
	/// at which the next send is allowed.
	/// </summary>
	float startTime = -1;
	float finishTime = -1;
	int connections = 0;
	bool isSent = false;
	
	// Use this for initialization
	void Start()
	{
		encoding = new UTF8Encoding();
		startTime = Time.time;
		finishTime = startTime + WAIT_TIME;
	}
	public void Load(string url, JsonPacket packet, DSN dsn)
	{
		Hashtable postHeader = new Hashtable(); 
		postHeader.Add("X-Sentry-Auth", PacketBuilder.CreateAuthenticationHeader(dsn)); 
		postHeader.Add("Content-Type", "application/json; charset=utf-8");
		PackerData data = new PackerData(url, packet, postHeader);
		AddToPool(data);
	}
	
	void AddToPool(PackerData data)
	{
		if(data.packet.Level == ErrorLevel.exception)
		{
			for(int i = 0; i < requestPool.Count; i++)
			{
				// Comparison is by Exception.Value, so the same exception reported twice is queued
				// once while the first copy is still pending.
				if(requestPool[i].packet.Exception != null && requestPool[i].packet.Exception.Value == data.packet.Exception.Value)
					return;
			}
		}
		requestPool.Add(data);
	}
	
	// Update is called once per frame
	void Update()
	{
		startTime += Time.deltaTime;
		if(connections >= 3)
		{
			finishTime = startTime + TRY_TO_CONNECT_TIME;
			connections = 0;
		}
		
		if(startTime >= finishTime && !isSent)
		{
			finishTime = startTime + WAIT_TIME;
			if(requestPool.Count > 0)
			{
				WWW www = new WWW(requestPool[0].url, encoding.GetBytes(requestPool[0].packet.Serialize()), requestPool[0].postHeader);
				StartCoroutine(WaitForRequest(www));
				connections++;
				isSent = true;
			}
		}
	}
	
	IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		if(www.error == null)
		{
			// A failed request stays at the head of the queue and is retried at the next slot
			// ahead of later packets.
			requestPool.RemoveAt(0);
			connections --;
		}
		isSent = false;
	}
}
