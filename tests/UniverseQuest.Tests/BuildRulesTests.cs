/*
 * Checks how text is parsed into vectors and how a key pressed on the program window turns into a
 * typed character.
 */
using Xunit;

public class BuildRulesTests
{
    [Fact]
    public void VectorsWithOtherThanTwoPartsAreRejected()
    {
        Assert.Null(Reflection.StringToValue("1, 2, 3", typeof(Vector2F)));
        Assert.Null(Reflection.StringToValue("1,x", typeof(Vector2I)));
    }

    [Theory]
    [InlineData(System.Windows.Forms.Keys.D7, false, "7")]
    [InlineData(System.Windows.Forms.Keys.OemQuestion, false, "/")]
    [InlineData(System.Windows.Forms.Keys.Space, true, " ")]
    public void AKeyPressedOnTheWindowTypesItsCharacter(System.Windows.Forms.Keys key, bool shift, string typed)
    {
        ProgramHarness.Start(ProgramHarness.WorkDir());
        ProgramHarness.KeyDown(key);
        ProgramHarness.Frames();
        // The first pressed key Input reports goes through KeyChars with the shift flag, and the
        // third argument stays false.
        Assert.Equal(typed, KeyChars.GetChar(Input.Get.GetFirstPressedKey(), shift, false));
    }
}
