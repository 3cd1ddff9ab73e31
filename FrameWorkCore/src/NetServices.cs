/*
 * Process-wide network service. HttpResponseAsync is a fire-and-forget GET that appends the
 * response body to the caller's buffer under the caller's lock. The POST pipeline has one slot,
 * mHttp, guarded by mHttpLocker: HttpRequestStart builds the body and opens the request,
 * HttpRequestCallback writes it, and HttpResponseCallback appends the reply and frees the slot.
 * TMLog feeds a queue that a background loop posts one key at a time through that same slot.
 * Platform actions such as opening URLs or purchases are virtual no-ops here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public class NetServices
{
	private readonly object mHttpLocker = new object();
	protected static NetServices sInstance = new NetServices();
	private WebRequest mHttp = null;
	private byte[] mHttpRequest = null;
	private StringBuilder mHttpResponse = null;
	
	private Task mTMTask = null;
	private string mTMPrefix = "";
	private List<string> mTMQueue = new List<string>();
	private readonly object mTMQueueLocker = new object();

	public static NetServices Get { get { return sInstance; } }

	public void HttpResponseAsync(string uri, StringBuilder output, object locker)
	{
		// Any exception is swallowed, so on failure the output buffer is simply left unchanged.
		Task.Run(() =>
		{
			try
			{
				HttpWebRequest req = (HttpWebRequest) WebRequest.Create(uri);
				using(HttpWebResponse resp = (HttpWebResponse) req.GetResponse())
				{
					using(System.IO.Stream stream = resp.GetResponseStream())
					{
						using(System.IO.StreamReader reader = new System.IO.StreamReader(stream))
						{
							lock(locker)
							{
								output.Append(reader.ReadToEnd());
							}
						}
					}
				}
			}
			catch
			{
			}
		});
	}
	public virtual void OpenURL(string url) {}
	public virtual void MailTo(string addr) {}
	public virtual void Rate(string appID) {}
	public virtual void BuyFull() {}
	public virtual bool IsAddOnActive(string addOnID) { return false; }
	public virtual void BuyAddOn(string addOnID) {}
	public virtual bool SomeAddOnPurchased() { return false; }
	public void TMPrefix(string prefix)
	{
		mTMPrefix = prefix;
	}
	public void TMLog (string key)
	{
		if(mTMTask == null)
		{
			// The loop starts on the first call, even when the key is empty, and never ends. Every
			// 100 ms it tries to post the head of the queue, and it removes the key only when
			// HttpRequestStart accepted it, so a busy slot means it retries later.
			mTMTask = Task.Run(() => {
				while(true)
				{
					if((mHttp == null) && (mTMQueue.Count > 0))
					{
						if(HttpRequestStart((Environment.GetEnvironmentVariable("UQ_SERVER_URL") ?? "https://telemetry.example") + "/tm.php", new Dictionary<string, object>(){
							{ "key", mTMPrefix + mTMQueue[0] }
						}, null))
						{
							lock(mTMQueueLocker)
							{
								mTMQueue.RemoveAt(0);
							}
						}
					}
					Task.Delay(100).Wait();
				}
			});
		}
		// Null or empty keys are not queued.
		if(key != null && key != String.Empty)
		{
			lock(mTMQueueLocker)
			{
				mTMQueue.Add(key);
			}
		}
	}
	public bool HttpRequestStart(string url, Dictionary<string, object> postData, StringBuilder response)
	{
		lock(mHttpLocker)
		{
			// Only one request can be in flight at a time: a busy slot returns false, and the
			// caller has to try again.
			if(mHttp != null)
			{
				return false;
			}
			// A null response buffer is allowed; the reply is then read and discarded.
			mHttpResponse = response;
			BuildPostData(postData);
			mHttp = WebRequest.Create(url);
			mHttp.Method = "POST";
			mHttp.ContentType = "application/x-www-form-urlencoded";
			mHttp.BeginGetRequestStream(HttpRequestCallback, null);
			return true;
		}
	}
	public void HttpRequestCancel()
	{
		lock(mHttpLocker)
		{
			if(mHttp != null)
			{
				mHttp.Abort();
				mHttp = null;
				mHttpRequest = null;
				mHttpResponse = null;
			}
		}
	}
	private void HttpRequestCallback(IAsyncResult result)
	{
		lock(mHttpLocker)
		{
			// If HttpRequestCancel ran in between, mHttp is null and the late callback does
			// nothing.
			if(mHttp != null)
			{
				try
				{
					using(Stream requestStream = mHttp.EndGetRequestStream(result))
					{
						requestStream.Write(mHttpRequest, 0, mHttpRequest.Length);
					}
					mHttp.BeginGetResponse(HttpResponseCallback, null);
				}
				catch(Exception)
				{
					mHttp.Abort();
					mHttp = null;
					mHttpResponse = null;
				}
				// The body is cleared after the write attempt, whether it succeeded or not.
				mHttpRequest = null;
			}
		}
	}
	private void HttpResponseCallback(IAsyncResult result)
	{
		lock(mHttpLocker)
		{
			if(mHttp != null)
			{
				try
				{
					Stream receiveStream = mHttp.EndGetResponse(result).GetResponseStream();
					StreamReader readStream = new StreamReader(receiveStream);
					string resp = readStream.ReadToEnd();
					if(mHttpResponse != null && resp != null)
					{
						mHttpResponse.Append(resp);
					}
				}
				catch(Exception)
				{
				}
				// The slot is freed after every response, whether it was read or failed, so the
				// next HttpRequestStart can proceed.
				mHttp.Abort();
				mHttp = null;
				mHttpResponse = null;
			}
		}
	}
	private void BuildPostData(Dictionary<string, object> postData)
	{
		StringBuilder str = new StringBuilder();
		if(postData != null)
		{
			bool first = true;
			foreach(KeyValuePair<string, object> pair in postData)
			{
				if(!first)
				{
					str.Append("&");
				}
				str.Append(pair.Key);
				str.Append("=");
				// Pairs are written as key=value joined by &, e.g. {a:1, b:x} gives a=1&b=x.
				// Values go through ToString, and nothing is escaped.
				str.Append(pair.Value.ToString());
				first = false;
			}
		}
		mHttpRequest = Encoding.UTF8.GetBytes(str.ToString());
	}
}
