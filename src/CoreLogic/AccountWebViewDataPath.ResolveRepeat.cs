/*
 * Builds the WebView2 data folder for an account, kept separate by region and by API host.
 */
using System.Security.Cryptography;
using System.Text;
namespace SelvoNor.CoreLogic;
public static class AccountWebViewDataPath{
 public static string Resolve(string localDataRoot,string region,Uri apiBaseUri){
  ArgumentException.ThrowIfNullOrWhiteSpace(localDataRoot);ArgumentException.ThrowIfNullOrWhiteSpace(region);ArgumentNullException.ThrowIfNull(apiBaseUri);
  if(!apiBaseUri.IsAbsoluteUri||apiBaseUri.Scheme is not("https"or"http"))throw new ArgumentException("Account API base URI must be absolute HTTP(S).",nameof(apiBaseUri));
  // Only scheme, host and port feed the hash, so different paths on one host share a folder, which
  // is named by the first 16 hex digits of the SHA-256.
  var approved=apiBaseUri.GetLeftPart(UriPartial.Authority).TrimEnd('/').ToLowerInvariant();
  var digest=Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(approved))).ToLowerInvariant()[..16];
  // Region "EU West" becomes "euwest", and a region left with no characters is rejected.
  var normalized=new string(region.ToLowerInvariant().Where(c=>char.IsAsciiLetterOrDigit(c)||c is'-'or'_').ToArray());
  if(normalized.Length==0)throw new ArgumentException("Account region is invalid.",nameof(region));
  return Path.Combine(localDataRoot,"WebView2","Account",$"{normalized}-{digest}");
 }
}
