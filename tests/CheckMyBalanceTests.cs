using Xunit;

namespace Backend.Tests
{
    public class CheckMyBalanceTests
    {
        [Theory]
        // with payment-cycle days a positive deposit counts with the credit
        [InlineData(100, 50, 3, 120, 1)]
        [InlineData(100, 50, 3, 151, 0)]
        // with payment-cycle days and no positive deposit the credit counts alone
        [InlineData(-40, 50, 3, 50, 1)]
        [InlineData(-40, 50, 3, 51, 0)]
        // without payment-cycle days only the deposit counts
        [InlineData(100, 500, 0, 100, 1)]
        [InlineData(100, 500, 0, 120, 0)]
        public void BookingAmountIsComparedWithWhatCounts(decimal deposit, decimal credit, int cycleDays, decimal amount, int expected)
        {
            Assert.Equal(expected, Service.Client.CheckMyBalance(deposit, credit, cycleDays, amount));
        }
    }
}
