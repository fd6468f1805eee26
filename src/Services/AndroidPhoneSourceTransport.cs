/*
 * Enumerates how an Android phone source is connected: none, USB, or the link transport.
 */
namespace SelvoNor.Services;

public enum AndroidPhoneSourceTransport { None, Usb, PririliaLink }
