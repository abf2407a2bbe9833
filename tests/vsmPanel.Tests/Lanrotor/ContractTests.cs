/*
 * Checks each Lanrotor Contract guard both ways. A failed check throws the expected exception
 * type, and any ArgumentException carries the parameter name. A passed check throws nothing and
 * never calls its exception factory.
 */
using Lanrotor.Common.Validation;
using Xunit;

namespace vsmPanel.Tests.Lanrotor;

public class ContractTests
{
    /// <summary>
    /// 5 and -1 fall on either side of the range 0 to 4, so both bounds are exercised.
    /// </summary>
    public static TheoryData<Action, Type> Failures => new()
    {
        { () => Contract.ArgumentNotNull<string>(null, "name"), typeof(ArgumentNullException) },
        { () => Contract.Argument(false, "name"), typeof(ArgumentException) },
        { () => Contract.Argument(false, "name", "must be visible"), typeof(ArgumentException) },
        { () => Contract.ArgumentWithinRange(5, 0, 4, "name"), typeof(ArgumentOutOfRangeException) },
        { () => Contract.ArgumentWithinRange(-1, 0, 4, "name"), typeof(ArgumentOutOfRangeException) },
        { () => Contract.IsTrue(false, () => new InvalidOperationException()), typeof(InvalidOperationException) },
        { () => Contract.IsFalse(true, () => new InvalidOperationException()), typeof(InvalidOperationException) },
        { () => Contract.NotNull(null, () => new NullReferenceException()), typeof(NullReferenceException) },
        { () => Contract.NotDisposed(true, new object()), typeof(ObjectDisposedException) },
    };

    [Theory]
    [MemberData(nameof(Failures))]
    public void Failed_check_throws_its_exception(Action check, Type expected)
    {
        // Record.Exception gives null when nothing is thrown, and IsType then fails.
        var exception = Record.Exception(check);

        Assert.IsType(expected, exception);
        // ArgumentNullException and ArgumentOutOfRangeException derive from ArgumentException, so
        // their ParamName is checked here too.
        if (exception is ArgumentException argument)
        {
            Assert.Equal("name", argument.ParamName);
        }
    }

    [Fact]
    public void Passed_checks_do_not_throw()
    {
        Contract.ArgumentNotNull("x", "name");
        Contract.Argument(true, "name", "message");
        Contract.ArgumentWithinRange(0, 0, 4, "name");
        // Both 0 and 4 pass, so the range includes both bounds.
        Contract.ArgumentWithinRange(4, 0, 4, "name");
        // The factories throw XunitException, so a passing check that called its factory would
        // fail the test.
        Contract.IsTrue<InvalidOperationException>(true, () => throw new Xunit.Sdk.XunitException("factory called"));
        Contract.IsFalse<InvalidOperationException>(false, () => throw new Xunit.Sdk.XunitException("factory called"));
        Contract.NotNull<NullReferenceException>(new object(), () => throw new Xunit.Sdk.XunitException("factory called"));
        // A null object is accepted while the disposed flag is false.
        Contract.NotDisposed(false, null);
    }
}
