namespace CommonRegisterShared.Models.HttpJsons
{
    /// <summary>What a consume-notify call uses up (the account server's numbering).</summary>
    public enum ConsumeType
    {
        Times = 4,
    }

    /// <summary>Body of POST consume-notify: the product, what is used up and how much.</summary>
    public class EquityConsumptionRequest
    {
        public EquityConsumptionRequest(int pid, ConsumeType type, int consumed_num)
        {
            this.pid = pid;
            this.type = type;
            this.consumed_num = consumed_num;
        }

        public int pid { get; set; }
        public ConsumeType type { get; set; }
        public int consumed_num { get; set; }
    }

    /// <summary>Data of the consume-notify answer; nothing in it is read.</summary>
    public class EquityConsumptionResponse
    {
    }
}
