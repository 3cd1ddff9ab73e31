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

    [Fact]
    public void KeyMapNamesAndKeyCharsNamesAreTheSameKeys()
    {
        Assert.Equal(InputKey.N7, InputKey.Seven);
        Assert.Equal("7", KeyChars.GetChar(InputKey.N7, false, false));
        Assert.Equal("{", KeyChars.GetChar(InputKey.LBracket, true, false));
        Assert.Equal(".", KeyChars.GetChar(InputKey.Period, false, false));
        Assert.Equal(0, (int)InputKey.UNKNOWN);
    }
}
