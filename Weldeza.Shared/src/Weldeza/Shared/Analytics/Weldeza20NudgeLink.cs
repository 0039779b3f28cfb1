namespace Weldeza.Shared.Analytics
{
    public enum Weldeza20NudgeLink
    {
        HookDesktopApp,
        DetailsMobileApp,
        DetailsBrowserExtension
    }
}
