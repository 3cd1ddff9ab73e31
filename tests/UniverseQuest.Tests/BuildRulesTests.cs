using Xunit;

public class BuildRulesTests
{
    [Theory]
    [InlineData("480, 270.5", typeof(Vector2F))]
    [InlineData("-3, 4", typeof(Vector2I))]
    [InlineData("CENTER_LEFT", typeof(Pivot))]
    public void StateFileValuesReadBackAsWritten(string text, System.Type type)
    {
        object value = Reflection.StringToValue(text, type);
        Assert.IsType(type, value);
        Assert.Equal(text, Reflection.ValueToString(value));
    }

    [Fact]
    public void VectorsWithOtherThanTwoPartsAreRejected()
    {
        Assert.Null(Reflection.StringToValue("1, 2, 3", typeof(Vector2F)));
        Assert.Null(Reflection.StringToValue("1,x", typeof(Vector2I)));
    }

    [Theory]
    [InlineData(System.Windows.Forms.Keys.D7, "7")]
    [InlineData(System.Windows.Forms.Keys.OemOpenBrackets, "[")]
    [InlineData(System.Windows.Forms.Keys.OemPeriod, ".")]
    [InlineData(System.Windows.Forms.Keys.Oemtilde, "`")]
    public void AKeyPressedOnTheWindowTypesItsCharacter(System.Windows.Forms.Keys key, string typed)
    {
        ProgramHarness.Start(ProgramHarness.WorkDir());
        ProgramHarness.KeyDown(key);
        ProgramHarness.Frames();
        Assert.Equal(typed, KeyChars.GetChar(Input.Get.GetFirstPressedKey(), false, false));
    }
}
