/*
 * What an inline control's text is: variables, a test case or breakpoints.
 */
namespace LanguageServerGateway.Contract;

public enum ChannelMode
{
    Variables,
    TestCase,
    Breakpoints
}
