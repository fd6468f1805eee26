namespace SelvoNor.Views;
