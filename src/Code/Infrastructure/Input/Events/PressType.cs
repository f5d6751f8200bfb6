namespace Code.Infrastructure.Input.Events
{
    public enum PressType
    {
        Down,
        Up
    }
}
