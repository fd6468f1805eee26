/*
 * Two inbox tiers; Featured is zero, so a default value is Featured.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightInboxTier
{
    Featured,
    More
}
