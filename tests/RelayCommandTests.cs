namespace garvafen.Tests
{
    using garvafen.ViewModel;
    using Xunit;

    public class RelayCommandTests
    {
        [Fact]
        public void NullParameterIsAllowedOtherwiseThePredicateDecides()
        {
            var command = new RelayCommand<string>(s => { }, s => s == "yes");
            Assert.True(command.CanExecute(null));
            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute("no"));
        }
    }
}
