/*
 * Seven enhancement scopes numbered from zero; a default value reads as Preview.
 */
namespace SelvoNor.CoreLogic;

public enum EnhancementScope
{
    Preview,
    Still,
    OfflineVideo,
    Record,
    Replay,
    Link,
    Publish
}
