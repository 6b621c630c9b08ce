# はじめの一歩: 出力欄にあいさつと今日の日付を表示します
import datetime

print("こんにちは、InsightPy！")
print("今日は", datetime.date.today(), "です")
