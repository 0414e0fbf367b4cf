/*
 * Checks RelayCommand's handling of a null parameter: for a reference type the predicate receives
 * null, and for a value type it receives the type's default.
 */
namespace garvafen.Tests
{
    using garvafen.ViewModel;
    using Xunit;

    public class RelayCommandTests
    {
        [Fact]
        public void ThePredicateDecidesAndANullParameterStandsForDefault()
        {
            var command = new RelayCommand<string>(s => { }, s => s == "yes");
            // The predicate gets null, and null == "yes" is false.
            Assert.False(command.CanExecute(null));
            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute("no"));

            int ran = -1;
            var valueCommand = new RelayCommand<int>(i => ran = i, i => i > 0);
            // The int predicate gets 0, and 0 > 0 is false.
            Assert.False(valueCommand.CanExecute(null));
            // Execute doesn't check CanExecute, so the action runs with 0 even though CanExecute
            // returned false, and ran changes from -1 to 0.
            valueCommand.Execute(null);
            Assert.Equal(0, ran);
        }
    }
}
