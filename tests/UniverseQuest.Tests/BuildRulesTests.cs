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
    [InlineData(System.Windows.Forms.Keys.D7, "7")]
    public void AKeyPressedOnTheWindowTypesItsCharacter(System.Windows.Forms.Keys key, string typed)
    {
        ProgramHarness.Start(ProgramHarness.WorkDir());
        ProgramHarness.KeyDown(key);
        ProgramHarness.Frames();
        Assert.Equal(typed, KeyChars.GetChar(Input.Get.GetFirstPressedKey(), false, false));
    }
}
