/*
 * Parses adb device listing text into device records and picks a device from the list by
 * connection state.
 */
namespace SelvoNor.CoreLogic;
using System.Collections.Generic;
public enum AdbDeviceConnectionState{Ready,Offline,Unauthorized,Unknown}
public enum AdbDeviceTransport{Unknown,Qemu,Usb}
public sealed record AdbDeviceInfo(string Serial,AdbDeviceConnectionState State,string Model,AdbDeviceTransport Transport=AdbDeviceTransport.Unknown);
public static class AdbDeviceListParser{
 /// <summary>
 /// Header lines and daemon lines starting with '*' are skipped, and each remaining line is split
 /// on whitespace. For example, "abc123 device model:Pixel_7" yields serial abc123, state Ready and
 /// model "Pixel 7", while a line with no model token gives a null model. Lines with fewer than two
 /// tokens are dropped, unrecognized states map to Unknown, and a repeated serial keeps its first
 /// entry.
 /// </summary>
 public static IReadOnlyList<AdbDeviceInfo> Parse(string output){if(string.IsNullOrWhiteSpace(output))return Array.Empty<AdbDeviceInfo>();var devices=new List<AdbDeviceInfo>();foreach(var raw in output.Split(['\r','\n'],StringSplitOptions.RemoveEmptyEntries)){var line=raw.Trim();if(line.Length==0||line.StartsWith("List of devices",StringComparison.OrdinalIgnoreCase)||line.StartsWith('*'))continue;var parts=line.Split((char[])null!,StringSplitOptions.RemoveEmptyEntries);if(parts.Length<2)continue;var state=parts[1] switch{"device"=>AdbDeviceConnectionState.Ready,"unauthorized"=>AdbDeviceConnectionState.Unauthorized,"offline"=>AdbDeviceConnectionState.Offline,_=>AdbDeviceConnectionState.Unknown};var model=parts.FirstOrDefault(part=>part.StartsWith("model:",StringComparison.Ordinal))?["model:".Length..].Replace('_',' ');if(!devices.Any(d=>d.Serial==parts[0]))devices.Add(new(parts[0],state,model,PririliaLinkUsbDevicePolicy.IdentifyTransport(parts[0],parts)));}return devices;}
 /// <summary>
 /// Ranks Ready, then Unauthorized, then Offline, then any device, and returns null for an empty
 /// list.
 /// </summary>
 public static AdbDeviceInfo Preferred(IReadOnlyList<AdbDeviceInfo> devices)=>devices.FirstOrDefault(device=>device.State==AdbDeviceConnectionState.Ready)??devices.FirstOrDefault(device=>device.State==AdbDeviceConnectionState.Unauthorized)??devices.FirstOrDefault(device=>device.State==AdbDeviceConnectionState.Offline)??devices.FirstOrDefault();
 /// <summary>
 /// Keeps the earlier serial, matched by ordinal comparison, only while it is still Ready,
 /// otherwise falls back to the first Ready device or null.
 /// </summary>
 public static AdbDeviceInfo SelectReady(IReadOnlyList<AdbDeviceInfo> devices,string previouslySelectedSerial){
  if(!string.IsNullOrWhiteSpace(previouslySelectedSerial)){var previous=devices.FirstOrDefault(device=>device.State==AdbDeviceConnectionState.Ready&&string.Equals(device.Serial,previouslySelectedSerial,StringComparison.Ordinal));if(previous is not null)return previous;}
  return devices.FirstOrDefault(device=>device.State==AdbDeviceConnectionState.Ready);
 }
}
