namespace com.garrarel.common.messaging.tuple
{
    // The tuple messages AmfSerializationAssembly registers; nothing here reads their members.
    public class Tuple2 { }
    public class Tuple3 { }
    public class Tuple4 { }
    public class Tuple5 { }
    public class Tuple6 { }
    public class Tuple7 { }
    public class Tuple8 { }
}
