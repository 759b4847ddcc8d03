/*
 * Checks IsIdValid at its bounds: five to 1024 characters, lowercase letters or digits only. Each
 * false case breaks one rule: 1025 long, four long, uppercase, a hyphen, or null.
 */
using MelroRa;
using Xunit;

public class EventDescriptorTests
{
    [Fact]
    public void IdMustBeFiveTo1024LowercaseLettersOrDigits()
    {
        Assert.True(new EventDescriptor { Id = "abc12" }.IsIdValid());
        Assert.True(new EventDescriptor { Id = new string('a', 1024) }.IsIdValid());
        Assert.False(new EventDescriptor { Id = new string('a', 1025) }.IsIdValid());
        Assert.False(new EventDescriptor { Id = "abc1" }.IsIdValid());
        Assert.False(new EventDescriptor { Id = "ABC12" }.IsIdValid());
        Assert.False(new EventDescriptor { Id = "ab-12" }.IsIdValid());
        Assert.False(new EventDescriptor { Id = null }.IsIdValid());
    }
}
