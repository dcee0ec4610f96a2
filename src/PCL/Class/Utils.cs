/*
 * IpAddress resolves a host name to its first IPv4 address, falling back to loopback text;
 * CheckOutput turns an empty native response into a small XML error response carrying a given
 * result code, and otherwise returns the response trimmed.
 */
using System.Net;

namespace PCL.Class
{
    using System.Text.RegularExpressions;

    internal class Utils
        {
            public static string IpAddress(string serverComputerName)
                {
                    IPHostEntry ipHostInfo ;
                    string returnAddress = IPAddress.Loopback.ToString();
                    try
                    {
                        ipHostInfo = Dns.GetHostEntry(serverComputerName);  
                    }
                    catch
                    {
                        // A failed DNS lookup yields the loopback address text instead of an
                        // error.
                        return returnAddress;
                    }
                
                    IPAddress[] aryAdd = ipHostInfo.AddressList;

    				if ( aryAdd.Length > 0 )
    				{
    					foreach(IPAddress item in aryAdd)
    					{
    						// Only dotted IPv4 text passes, so IPv6 entries are skipped; with none
    						// left, loopback is returned.
    						if ( IsIpAddressValidating(item.ToString()))
    						{
    							returnAddress = item.ToString();
                                break;
    						}
    					}
    				}
                    return returnAddress;
                }
            static bool IsIpAddressValidating(string nameOrIp)
                {
                    return Regex.IsMatch(nameOrIp, @"\b((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$\b");
                }
            public static string CheckOutput(string requestStr, string responseStr = @"", string resultCode = @"10053")
                {
                    string response = responseStr.Trim();
                    if (string.IsNullOrEmpty(response))
                    {
                        // Pin-pad test requests get a fixed label; others get what
                        // UtilsL.GetStringBetweenTwoStrings returns for the "<Command>" and "</"
                        // markers.
                        var command = requestStr.Contains("Test_Pinpad_Communication")
                            ? "Test PinPad Communication"
                            : UtilsLib.UtilsL.GetStringBetweenTwoStrings(requestStr, "<Command>", "</");

                        command = (command != "")
                            ? "   <Command>" + command + "</Command>\r\n"
                            : "";
                        string element = (resultCode == "1043") ? "Status" : "ResultCode";
                        // Example: command Sale and code 10053 give a <Response> line, an indented
                        // <Command>Sale</Command> line, an indented <ResultCode>10053</ResultCode>
                        // line and </Response>, separated by CRLF; code 1043 uses a Status element
                        // instead.
                        response =
                            "<Response>\r\n" + command +
                            @"   <"+ element + ">" +   resultCode + "</" + element + ">\r\n" +
                            @"</Response>";

                        Globals.Instance.Log.Error(response, "PclServiceWrapper", false);
                    }
                    return response;
                }
        }
}
