/*
 * Batches commands of type T and hands them to OnSendCommands as an array. A command added while
 * no wait is running is sent at once, and a coroutine on the given MonoBehaviour then collects
 * later commands into one send. Each command arriving during the wait extends it, up to a cap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Solitaire.Game.Controller
{
public class OnlineCommandQueue<T>
{
	List<T>			commandList;
	MonoBehaviour	monoBehaviour;
	Coroutine		waitCoroutine;
	float			timeToWait;
	float			additionalTimeToWait;
	float			timeToWaitOnNewCommand;
	float 			maximumTimeToWait;

	public event Action<T[]>	OnSendCommands;

	public OnlineCommandQueue(MonoBehaviour monoBehaviour, float timeToWait = 0.5f, float timeToWaitOnNewCommand = 0.1f, float maximumTimeToWait = 1.5f)
	{
		this.monoBehaviour = monoBehaviour;
		
		commandList = new List<T>();

		waitCoroutine	= null;

		this.timeToWait = timeToWait;
		this.timeToWaitOnNewCommand	= timeToWaitOnNewCommand;
		this.maximumTimeToWait = maximumTimeToWait;
		additionalTimeToWait = 0.0f;
	}

	void CallOnSendCommands()
	{
		if (OnSendCommands != null)
			OnSendCommands(commandList.ToArray());
	}

	IEnumerator WaitCoroutine()
	{
		float time = timeToWait;


		yield return new WaitForSeconds(timeToWait);
		// The cap is checked only before each extension, so the total wait can exceed
		// maximumTimeToWait. With the defaults, three commands in the first 0.5 s add 0.3 s, so
		// the total is 0.8 s before one send.
		while (time < maximumTimeToWait && additionalTimeToWait > 0.0f)
		{
			time += additionalTimeToWait;
			float wait = additionalTimeToWait;
			additionalTimeToWait = 0.0f;
			yield return new WaitForSeconds(wait);
		}

		Send();

		waitCoroutine = null;
	}

	void Send()
	{
		additionalTimeToWait = 0.0f;
		if (commandList.Count > 0)
		{
			CallOnSendCommands();
			commandList.Clear();
		}
	}

	public void AddCommand(T command)
	{
		commandList.Add(command);

		// Send flushes the list, this command included, so it goes out immediately and the new
		// coroutine holds back what follows.
		if (waitCoroutine == null)
		{
			Send();
			waitCoroutine = monoBehaviour.StartCoroutine(WaitCoroutine());
		}
		else
		{
			additionalTimeToWait += timeToWaitOnNewCommand;
		}
	}
}
}
