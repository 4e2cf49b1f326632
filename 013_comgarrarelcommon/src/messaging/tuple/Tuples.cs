namespace com.garrarel.common.messaging.tuple
{
    public class Tuple2
    {
        public object _1;
        public object _2;
    }

    public class Tuple3
    {
        public object _1;
        public object _2;
        public object _3;
    }

    public class Tuple4
    {
        public object _1;
        public object _2;
        public object _3;
        public object _4;
    }

    public class Tuple5
    {
        public object _1;
        public object _2;
        public object _3;
        public object _4;
        public object _5;
    }

    public class Tuple6
    {
        public object _1;
        public object _2;
        public object _3;
        public object _4;
        public object _5;
        public object _6;
    }

    public class Tuple7
    {
        public object _1;
        public object _2;
        public object _3;
        public object _4;
        public object _5;
        public object _6;
        public object _7;
    }

    public class Tuple8
    {
        public object _1;
        public object _2;
        public object _3;
        public object _4;
        public object _5;
        public object _6;
        public object _7;
        public object _8;
    }
}
