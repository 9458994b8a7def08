// Stands in for the "Internet Reachability Verifier" asset: verified when a TCP socket to a well-known host (or to the setting INTERNET_REACHABILITY_HOST, host:port) opens.
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
	public enum Status
	{
		Offline,
		PendingVerification,
		Error,
		Mismatch,
		NetVerified
	}

	public delegate void StatusChangedDelegate(Status newStatus);

	private static readonly string[] sHosts = { "www.google.com", "www.cloudflare.com" };
	private static InternetReachabilityVerifier sInstance;
	private volatile int mStatus = (int)Status.PendingVerification;
	private Status mReportedStatus = Status.PendingVerification;

	public event StatusChangedDelegate statusChangedDelegate;

	public static InternetReachabilityVerifier Instance { get { return sInstance; } }

	public Status status { get { return (Status)mStatus; } }

	private void Awake()
	{
		sInstance = this;
		forceReverification();
	}

	/// <summary>
	/// Checks again in the background; the status is PendingVerification until it is done.
	/// </summary>
	public void forceReverification()
	{
		mStatus = (int)Status.PendingVerification;
		Task.Run(() => { mStatus = (int)(CanOpenSocket() ? Status.NetVerified : Status.Offline); });
	}

	/// <summary>
	/// Status changes reach statusChangedDelegate on the main thread, in the next Update.
	/// </summary>
	private void Update()
	{
		Status current = status;
		if (current != mReportedStatus)
		{
			mReportedStatus = current;
			if (statusChangedDelegate != null)
			{
				statusChangedDelegate(current);
			}
		}
	}

	private void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	private static bool CanOpenSocket()
	{
		string setting = System.Environment.GetEnvironmentVariable("INTERNET_REACHABILITY_HOST");
		foreach (string host in setting != null ? new[] { setting } : sHosts)
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					string[] address = (host + ":443").Split(':');
					if (client.ConnectAsync(address[0], int.Parse(address[1])).Wait(3000) && client.Connected)
					{
						return true;
					}
				}
			}
			catch (System.Exception)
			{
			}
		}
		return false;
	}
}
