/*
 * Names SQL Server major version numbers by release year, from 8 for SQL2000 up to 15 for SQL2019.
 */
namespace SyreRo.Model {
    public class SqlServerVersion {
        public static int SQL2000 => 8;
        public static int SQL2005 => 9;
        public static int SQL2008 => 10;
        public static int SQL2012 => 11;
        public static int SQL2014 => 12;
        public static int SQL2016 => 13;
        public static int SQL2017 => 14;
        public static int SQL2019 => 15;
    }
}
