// Stands in for SukiUI's Animate<T> extension: runs a from/to animation of one property and keeps the end value.
using Avalonia;
using Avalonia.Animation;
using Avalonia.Styling;

namespace SukiUI;

public static class AnimationExtensions
{
    public static Task Animate<T>(this Animatable control, AvaloniaProperty<T> property, T from, T to, int duration = 300)
    {
        var animation = new Animation
        {
            Duration = TimeSpan.FromMilliseconds(duration),
            FillMode = FillMode.Forward,
            Children =
            {
                new KeyFrame { Cue = new Cue(0d), Setters = { new Setter(property, from) } },
                new KeyFrame { Cue = new Cue(1d), Setters = { new Setter(property, to) } },
            },
        };
        return animation.RunAsync(control);
    }
}
