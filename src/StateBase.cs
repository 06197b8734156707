/*
 * Base of LabelHolder and RuleEntry, the states that UpdateState holds as its pending update. Each
 * subclass reports a fixed priority byte.
 */
abstract class StateBase
{
    public abstract byte GetPriority();
}
