/*
 * Carries an exit code together with standard output and standard error text.
 */
namespace SelvoNor.Services;

public sealed record PhoneSourceProcessResult(int ExitCode, string StandardOutput, string StandardError);
