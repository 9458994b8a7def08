namespace Parse
{
	public class ParseObject { }
	public class ParseUser : ParseObject { }
	public class ParseFile { }
	public class ParseFieldNameAttribute : System.Attribute { public ParseFieldNameAttribute(string s) { } }
	public class ParseClassNameAttribute : System.Attribute { public ParseClassNameAttribute(string s) { } }
}
namespace Platform.Android { public class PermissionProvider : UnityEngine.MonoBehaviour { } }
namespace UnityEngine { public enum LogType { Error, Assert, Warning, Log, Exception } }
public class InternetReachabilityVerifier : UnityEngine.MonoBehaviour { public enum Status { Offline, NetVerified } }
