/*
 * Runs the importer from the console. It calls ImportQuestions and writes the importer's Message
 * text to message.txt. If any exception is thrown, it prints the message and stack trace and saves
 * them to error.txt.
 */
using System;
using System.Dynamic;
using System.Security.Cryptography;
using System.Transactions;

using Dapper;
using HtmlAgilityPack;
using Npgsql;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using QuestionImporter;
using System.IO;

namespace DapperTest
{
    class Program
    {
        static void Main(string[] args)
        {
            // The value starts empty, so error.txt is written only when the catch block has added
            // text.
            string error = "";
            string message = "";
            try{
                Console.WriteLine("Importing Questions & Answers ...");
                QuestionImporter.Importer import = new Importer();
                import.ImportQuestions();
                Console.WriteLine("");
                Console.WriteLine("");
                Console.WriteLine("Imported successfully.");
                // If Message is null, message.txt is still written, but it is empty.
                if(import.Message != null){
                    message = import.Message.ToString();
                }
                File.WriteAllText("message.txt", message);
            }catch(Exception ex){
                error += ex.Message;
                error += ex.StackTrace;
                Console.WriteLine("");
                Console.WriteLine("ERROR : " + error);
            }
            if(!string.IsNullOrWhiteSpace(error)){
                File.WriteAllText("error.txt", error);
            }
            Console.WriteLine("");
            // Blocks until input arrives, so the console window stays open after either outcome.
            Console.Read();
        }
    }
}
